using EvvaVik.ZalriNia.Framework.Properties;
using System.Security.Permissions;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 监视指定读取、写入和删除的文件状态的类。此类为哑类型。
    /// </summary>
    public sealed class NullFileStateMonitor : IFileStateMonitor
    {
        /// <summary>
        /// 初始化 <see cref="NullFileStateMonitor"/> 类的新实例。
        /// </summary>
        public NullFileStateMonitor()
        {
        }

        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务。
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 为特定文件注册文件状态回调。
        /// </summary>
        /// <param name="path">文件的路径。</param>
        /// <param name="callback">要注册的回调。</param>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public void Register(string path, MonitoredFileCallback callback)
        {
        }

        /// <summary>
        /// 注销特定文件已注册的文件状态回调。
        /// </summary>
        /// <param name="path">文件的路径。</param>
        /// <param name="callback">要注销的回调。</param>
        public void Unregister(string path, MonitoredFileCallback callback)
        {
        }
    }
}
