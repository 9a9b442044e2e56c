namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Displays the user name for the current user.
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_LoginName")]
    public class LoginName : System.Web.UI.WebControls.LoginName {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginName"/> class.
        /// </summary>
        public LoginName() {
            // Applies configured defaults to the standard LoginName control before markup sets its
            // properties.
            ControlInitializer.ApplyProperties(this);
        }
    }
}
