/*
 * Web Forms ScriptManager whose constructor applies the framework's control initializer property
 * defaults.
 */
using System.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI
{
    /// <summary>
    /// <see cref="UpdatePanel"/>的托管器容器。
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_ScriptManager")]
    public class ScriptManager : System.Web.UI.ScriptManager
    {
        /// <summary>
        /// 初始化<see cref="EvvaVik.ZalriNia.Framework.Web.UI.ScriptManager"/>实例。
        /// </summary>
        public ScriptManager()
        {
            ControlInitializer.ApplyProperties(this);
        }
    }
}
