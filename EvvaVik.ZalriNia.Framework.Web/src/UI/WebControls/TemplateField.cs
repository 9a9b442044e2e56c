/*
 * Standard TemplateField that applies ControlInitializer properties on construction. CreateField
 * returns this subclass so cloned fields keep the behavior.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTargetAttribute]
    [WebDescription("Description_TemplateField")]
    public class TemplateField : System.Web.UI.WebControls.TemplateField
    {
        public TemplateField()
        {
            ControlInitializer.ApplyProperties(this);
        }

        protected override DataControlField CreateField()
        {
            return new TemplateField();
        }
    }
}
