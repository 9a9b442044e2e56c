namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Displays either a login link or a logout link, depending on whether the current user is authenticated.
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_LoginStatus")]
    public class LoginStatus : System.Web.UI.WebControls.LoginStatus {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginStatus"/> class.
        /// </summary>
        public LoginStatus() {
            // Applies configured defaults to the standard LoginStatus control before markup sets
            // its properties, so explicit values win.
            ControlInitializer.ApplyProperties(this);
        }
    }
}
