namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls {
    /// <summary>
    /// Provides a user interface for logging into an ASP.NET Web site.
    /// </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_Login")]
    public class Login : System.Web.UI.WebControls.Login {
        /// <summary>
        /// Initializes a new instance of the <see cref="Login"/> class.
        /// </summary>
        public Login() {
            // Applies configured defaults to the standard Login control before markup sets its
            // properties.
            ControlInitializer.ApplyProperties(this);
        }
    }
}
