namespace EvvaVik.ZalriNia.Framework.ServiceProcess.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvvaVik.ZalriNia.Framework.ServiceProcess.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        internal static string Argument_EmptyServiceContextName
        {
            get
            {
                return ResourceManager.GetString("Argument_EmptyServiceContextName", resourceCulture);
            }
        }
        internal static string Argument_InvalidEnum
        {
            get
            {
                return ResourceManager.GetString("Argument_InvalidEnum", resourceCulture);
            }
        }
        internal static string Argument_ServiceCommand_CannotUsePowerEventResult
        {
            get
            {
                return ResourceManager.GetString("Argument_ServiceCommand_CannotUsePowerEventResult", resourceCulture);
            }
        }
        internal static string Argument_ServiceCommand_InvalidServiceCommandType
        {
            get
            {
                return ResourceManager.GetString("Argument_ServiceCommand_InvalidServiceCommandType", resourceCulture);
            }
        }
        internal static string Argument_ServiceCommand_InvalidStopOrShutdownRequestResponse
        {
            get
            {
                return ResourceManager.GetString("Argument_ServiceCommand_InvalidStopOrShutdownRequestResponse", resourceCulture);
            }
        }
        internal static string CannotStart_Default
        {
            get
            {
                return ResourceManager.GetString("CannotStart_Default", resourceCulture);
            }
        }
        internal static string Confirm_ExitForce_Message
        {
            get
            {
                return ResourceManager.GetString("Confirm_ExitForce_Message", resourceCulture);
            }
        }
        internal static string Confirm_ExitForce_Title
        {
            get
            {
                return ResourceManager.GetString("Confirm_ExitForce_Title", resourceCulture);
            }
        }
        internal static string Description_ApplicationServiceSettings_Arguments
        {
            get
            {
                return ResourceManager.GetString("Description_ApplicationServiceSettings_Arguments", resourceCulture);
            }
        }
        internal static string Description_ApplicationServiceSettings_Exit
        {
            get
            {
                return ResourceManager.GetString("Description_ApplicationServiceSettings_Exit", resourceCulture);
            }
        }
        internal static string Description_ApplicationServiceSettings_Start
        {
            get
            {
                return ResourceManager.GetString("Description_ApplicationServiceSettings_Start", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_Account
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_Account", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_Description
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_Description", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_DisplayName
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_DisplayName", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_LogPath
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_LogPath", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_Password
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_Password", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_ServiceName
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_ServiceName", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_StartMode
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_StartMode", resourceCulture);
            }
        }
        internal static string Description_ServiceInstallSettings_User
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceInstallSettings_User", resourceCulture);
            }
        }
        internal static string Description_ServiceUninstallSettings_LogPath
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceUninstallSettings_LogPath", resourceCulture);
            }
        }
        internal static string Description_ServiceUninstallSettings_ServiceName
        {
            get
            {
                return ResourceManager.GetString("Description_ServiceUninstallSettings_ServiceName", resourceCulture);
            }
        }
        internal static string InvalidOperation_ServiceCommand_AlreadyReturnResponse
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_ServiceCommand_AlreadyReturnResponse", resourceCulture);
            }
        }
        internal static string InvalidOperation_ServiceCommand_AlreadySetResponse
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_ServiceCommand_AlreadySetResponse", resourceCulture);
            }
        }
        internal static string InvalidOperation_ServiceCommand_DoNotUseResponse
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_ServiceCommand_DoNotUseResponse", resourceCulture);
            }
        }
        internal static string InvalidOperation_ServiceContext_ServiceIsNotRunning
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_ServiceContext_ServiceIsNotRunning", resourceCulture);
            }
        }
        internal static string InvalidOperation_ServiceControlDialog_CannotChangeProperties
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_ServiceControlDialog_CannotChangeProperties", resourceCulture);
            }
        }
        internal static string InvalidOperation_WindowsService_ServiceIsAlreadyRunning
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_WindowsService_ServiceIsAlreadyRunning", resourceCulture);
            }
        }
        internal static string InvalidOperation_WindowsServiceContext
        {
            get
            {
                return ResourceManager.GetString("InvalidOperation_WindowsServiceContext", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_BeingShutdown
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_BeingShutdown", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_ChangingSession
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_ChangingSession", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Continuing
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Continuing", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_HandlingPowerEvent
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_HandlingPowerEvent", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Paused
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Paused", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Pausing
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Pausing", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_ProcessingCommand
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_ProcessingCommand", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Running
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Running", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Starting
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Starting", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Stopped
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Stopped", resourceCulture);
            }
        }
        internal static string Label_ServiceControlStatus_Stopping
        {
            get
            {
                return ResourceManager.GetString("Label_ServiceControlStatus_Stopping", resourceCulture);
            }
        }
        internal static string Log_ApplicationServiceContext_CommandThreadExceptionOccurred
        {
            get
            {
                return ResourceManager.GetString("Log_ApplicationServiceContext_CommandThreadExceptionOccurred", resourceCulture);
            }
        }
        internal static string Log_OnContinueExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnContinueExecuting", resourceCulture);
            }
        }
        internal static string Log_OnContinueFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnContinueFailed", resourceCulture);
            }
        }
        internal static string Log_OnContinueSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnContinueSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnCustomCommandExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnCustomCommandExecuting", resourceCulture);
            }
        }
        internal static string Log_OnCustomCommandFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnCustomCommandFailed", resourceCulture);
            }
        }
        internal static string Log_OnCustomCommandSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnCustomCommandSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnPauseExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnPauseExecuting", resourceCulture);
            }
        }
        internal static string Log_OnPauseFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnPauseFailed", resourceCulture);
            }
        }
        internal static string Log_OnPauseSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnPauseSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnPowerEventExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnPowerEventExecuting", resourceCulture);
            }
        }
        internal static string Log_OnPowerEventFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnPowerEventFailed", resourceCulture);
            }
        }
        internal static string Log_OnPowerEventSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnPowerEventSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnSessionChangeExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnSessionChangeExecuting", resourceCulture);
            }
        }
        internal static string Log_OnSessionChangeFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnSessionChangeFailed", resourceCulture);
            }
        }
        internal static string Log_OnSessionChangeSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnSessionChangeSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnShutdownExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnShutdownExecuting", resourceCulture);
            }
        }
        internal static string Log_OnShutdownFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnShutdownFailed", resourceCulture);
            }
        }
        internal static string Log_OnShutdownSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnShutdownSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnShutdownSuccessfulWithErrorCode
        {
            get
            {
                return ResourceManager.GetString("Log_OnShutdownSuccessfulWithErrorCode", resourceCulture);
            }
        }
        internal static string Log_OnStartExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnStartExecuting", resourceCulture);
            }
        }
        internal static string Log_OnStartFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnStartFailed", resourceCulture);
            }
        }
        internal static string Log_OnStartSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnStartSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnStopExecuting
        {
            get
            {
                return ResourceManager.GetString("Log_OnStopExecuting", resourceCulture);
            }
        }
        internal static string Log_OnStopFailed
        {
            get
            {
                return ResourceManager.GetString("Log_OnStopFailed", resourceCulture);
            }
        }
        internal static string Log_OnStopSuccessful
        {
            get
            {
                return ResourceManager.GetString("Log_OnStopSuccessful", resourceCulture);
            }
        }
        internal static string Log_OnStopSuccessfulWithErrorCode
        {
            get
            {
                return ResourceManager.GetString("Log_OnStopSuccessfulWithErrorCode", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandCannotSendAtStopped
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandCannotSendAtStopped", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandDidNotTreated
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandDidNotTreated", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandDispose
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandDispose", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandReceived
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandReceived", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandReceiveTimeout
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandReceiveTimeout", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandSending
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandSending", resourceCulture);
            }
        }
        internal static string Log_ServiceCommandTimeoutExtend
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceCommandTimeoutExtend", resourceCulture);
            }
        }
        internal static string Log_ServiceDisposed
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceDisposed", resourceCulture);
            }
        }
        internal static string Log_ServiceFinished
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceFinished", resourceCulture);
            }
        }
        internal static string Log_ServiceFinishedWithErrorCode
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceFinishedWithErrorCode", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadAborted
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadAborted", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadExceptionOccurred
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadExceptionOccurred", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadStarted
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadStarted", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadStop
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadStop", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadStopped
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadStopped", resourceCulture);
            }
        }
        internal static string Log_ServiceThreadStopWaiting
        {
            get
            {
                return ResourceManager.GetString("Log_ServiceThreadStopWaiting", resourceCulture);
            }
        }
        internal static string Message_InstallerUsage
        {
            get
            {
                return ResourceManager.GetString("Message_InstallerUsage", resourceCulture);
            }
        }
        internal static string Message_ServiceProgramBase_ExceptionHeader
        {
            get
            {
                return ResourceManager.GetString("Message_ServiceProgramBase_ExceptionHeader", resourceCulture);
            }
        }
        internal static string Message_ServiceProgramBase_ExceptionProperty
        {
            get
            {
                return ResourceManager.GetString("Message_ServiceProgramBase_ExceptionProperty", resourceCulture);
            }
        }
        internal static string Message_ServiceProgramBase_ExceptionPropertyWithIndex
        {
            get
            {
                return ResourceManager.GetString("Message_ServiceProgramBase_ExceptionPropertyWithIndex", resourceCulture);
            }
        }
        internal static string Message_ServiceProgramBase_ExceptionStackTrace
        {
            get
            {
                return ResourceManager.GetString("Message_ServiceProgramBase_ExceptionStackTrace", resourceCulture);
            }
        }
    }
}
