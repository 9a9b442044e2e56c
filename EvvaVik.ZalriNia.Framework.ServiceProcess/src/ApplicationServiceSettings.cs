/*
 * Holds the options for the in-process service dialog: whether to start the service at once, the
 * start arguments and whether to exit after starting. The CommandLineArgumentMember attributes tie
 * each field to a long and a short command-line switch, and only "arguments" is marked as
 * required. Nothing in this class assigns the readonly fields, so a plain new instance has start
 * and exit set to false and arguments set to null.
 */
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
    /// <summary>
    /// 应用程序进程服务的设置。
    /// </summary>
    internal sealed class ApplicationServiceSettings
    {
        /// <summary>
        /// 是否以开始方式启动模拟服务。
        /// </summary>
        [CommandLineArgumentMember("start", ArgumentShortName = "s", IsRequiredOption = false)]
        [ServiceDescription("Description_ApplicationServiceSettings_Start")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool start;

        /// <summary>
        /// 开始模拟服务的参数。
        /// </summary>
        [CommandLineArgumentMember("arguments", ArgumentShortName = "a", IsRequiredOption = true)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [ServiceDescription("Description_ApplicationServiceSettings_Arguments")]
        private readonly string arguments;

        /// <summary>
        /// 开始模拟服务后是否自动退出程序。
        /// </summary>
        [CommandLineArgumentMember("exit", ArgumentShortName = "x", IsRequiredOption = false)]
        [ServiceDescription("Description_ApplicationServiceSettings_Exit")]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool exit;

        /// <summary>
        /// 获取一个值，该值设置以开始方式启动模拟服务。
        /// </summary>
        internal bool Start
        {
            get
            {
                return start;
            }
        }

        /// <summary>
        /// 获取开始模拟服务的参数。
        /// </summary>
        internal string Arguments
        {
            get
            {
                // A missing value is returned as an empty string, so callers never receive null.
                return arguments ?? string.Empty;
            }
        }

        /// <summary>
        /// 获取一个值，该值设置开始模拟服务后是否自动退出程序。
        /// </summary>
        internal bool Exit
        {
            get
            {
                return exit;
            }
        }
    }
}
