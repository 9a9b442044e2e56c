/*
 * Standard TreeView that applies ControlInitializer properties on construction and changes nothing
 * else.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTargetAttribute]
    [WebDescription("Description_TreeView")]
    public class TreeView : System.Web.UI.WebControls.TreeView
    {
        public TreeView()
        {
            ControlInitializer.ApplyProperties(this);
        }
    }
}
