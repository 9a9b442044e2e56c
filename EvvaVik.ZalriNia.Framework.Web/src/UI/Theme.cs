/*
 * Immutable description of a theme: its virtual path, whether it is global, and a name taken from
 * the last segment of that path.
 */
using System.Diagnostics;
using System.Web;
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
    /// <summary>
    /// 主题样式生命周期。
    /// </summary>
    [DebuggerDisplay(@"\{Name = {name} Global = {isGlobal}\}")]
    public class Theme
    {
        /// <summary>
        /// 主题的名称。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string name;

        /// <summary>
        /// 获取主题名称所在的虚拟路径，该虚拟路径的最后部分必须是主题名称。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly string path;

        /// <summary>
        /// 指示是否是全局主题。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly bool isGlobal;

        /// <summary>
        /// 初始化<see cref="Theme"/>实例。
        /// </summary>
        /// <param name="path">主题名称所在的虚拟路径，该虚拟路径的最后部分必须是主题名称。</param>
        /// <param name="isGlobal">指示是否是全局主题。</param>
        internal Theme(string path, bool isGlobal)
        {
            // Path.GetFileName keeps the text after the last separator: "~/App_Themes/Blue" gives
            // "Blue". A path ending in '/' gives an empty name, so the path must end with the
            // theme name.
            name = System.IO.Path.GetFileName(path);
            this.path = path;
            this.isGlobal = isGlobal;
        }

        /// <summary>
        /// 获取主题样式的名称。
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 获取主题名称所在的虚拟路径，该虚拟路径的最后部分必须是主题名称。
        /// </summary>
        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// 指示是否是全局主题。
        /// </summary>
        public bool IsGlobal
        {
            get { return isGlobal; }
        }
    }
}
