/*
 * Numeric message identifiers grouped by hundreds: 40xx for the service thread, 41xx for service
 * commands, 43xx for the service event handlers, 44xx for the command thread and 45xx for the end
 * of the service. Within the 43xx block the tens digit picks the handler and the last digit the
 * phase: 1 executing, 2 successful, 3 successful with an error code and 9 failed. For example,
 * pause is handler 3, so OnPauseFailed is 4339.
 */
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    // Logging
    internal static class Logging
    {
        #region constField
        #region ServiceThread
        /// <summary>
        /// Thread lifecycle identifiers run 4001 to 4004 in start-to-stop order; abnormal endings
        /// start at 4011.
        /// </summary>
        internal const int ServiceThreadStarted = 4001;
        internal const int ServiceThreadStop = 4002;
        internal const int ServiceThreadStopWaiting = 4003;
        internal const int ServiceThreadStopped = 4004;
        internal const int ServiceThreadAborted = 4011;
        internal const int ServiceThreadExceptionOccurred = 4012;
        #endregion
        #region ServiceCommand
        /// <summary>
        /// Normal send, receive and dispose are 410x, timeout extension is 4111, and 412x and 413x
        /// cover commands that could not be delivered or handled.
        /// </summary>
        internal const int ServiceCommandSending = 4101;
        internal const int ServiceCommandReceived = 4102;
        internal const int ServiceCommandDispose = 4103;
        internal const int ServiceCommandTimeoutExtend = 4111;
        internal const int ServiceCommandCannotSendAtStopped = 4121;
        internal const int ServiceCommandReceiveTimeout = 4122;
        internal const int ServiceCommandDidNotTreated = 4131;
        #endregion
        #region Event
        /// <summary>
        /// Only stop and shutdown have a third identifier, ending in 3, for finishing with an error
        /// code.
        /// </summary>
        internal const int OnStartExecuting = 4301;
        internal const int OnStartSuccessful = 4302;
        internal const int OnStartFailed = 4309;
        internal const int OnStopExecuting = 4311;
        internal const int OnStopSuccessful = 4312;
        internal const int OnStopSuccessfulWithErrorCode = 4313;
        internal const int OnStopFailed = 4319;
        internal const int OnContinueExecuting = 4321;
        internal const int OnContinueSuccessful = 4322;
        internal const int OnContinueFailed = 4329;
        internal const int OnPauseExecuting = 4331;
        internal const int OnPauseSuccessful = 4332;
        internal const int OnPauseFailed = 4339;
        internal const int OnShutdownExecuting = 4341;
        internal const int OnShutdownSuccessful = 4342;
        internal const int OnShutdownSuccessfulWithErrorCode = 4343;
        internal const int OnShutdownFailed = 4349;
        internal const int OnCustomCommandExecuting = 4351;
        internal const int OnCustomCommandSuccessful = 4352;
        internal const int OnCustomCommandFailed = 4359;
        internal const int OnSessionChangeExecuting = 4361;
        internal const int OnSessionChangeSuccessful = 4362;
        internal const int OnSessionChangeFailed = 4369;
        internal const int OnPowerEventExecuting = 4371;
        internal const int OnPowerEventSuccessful = 4372;
        internal const int OnPowerEventFailed = 4379;
        #endregion
        /// <summary>
        /// Standalone identifiers outside the per-handler pattern.
        /// </summary>
        internal const int CommandThreadExceptionOccurred = 4401;
        /// <summary>
        /// Disposal comes first, then finishing, plain (4502) or with an error code (4503).
        /// </summary>
        internal const int ServiceDisposed = 4501;
        internal const int ServiceFinished = 4502;
        internal const int ServiceFinishedWithErrorCode = 4503;
        #endregion
    }
}
