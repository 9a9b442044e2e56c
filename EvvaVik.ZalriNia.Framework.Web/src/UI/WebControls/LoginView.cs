/*
 * Subclasses the ASP.NET LoginView so that every new instance runs
 * ControlInitializer.ApplyProperties when it is constructed.
 */
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    [ControlInitializerTarget]
    [WebDescription("Description_LoginView")]
    public class LoginView : System.Web.UI.WebControls.LoginView
    {
        public LoginView()
        {
            ControlInitializer.ApplyProperties(this);
        }
    }
}
