/*
 * Defines the service methods named by the test site's Test.jsvc and the module that signs
 * requests in from headers. Each service derives from ServiceMethod, and the value it returns from
 * Execute is what the tests see as JSON. Attributed fields are filled from request parameters and
 * the configured connection. TestUserModule handles AuthenticateRequest, so the principal is set
 * before a service runs.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Web;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Validator;
using EvvaVik.ZalriNia.Framework.Web;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Modules;
using EvvaVik.ZalriNia.Framework.Web.Services;

// The services of the test site (Resources/Web/Hosting/Test.jsvc) and its sign-in module.
namespace EvvaVik.ZalriNia.Framework.Tests.Web.Hosting
{
    // Echoes its parameters and the connection string of the configured connection "db".
    public class EchoServiceMethod : ServiceMethod<object>
    {
        /// <summary>
        /// Checked against the range 0 to 9, so n=10 gives the 400 answer with the message "The
        /// value must be 9 or less."
        /// </summary>
        [ParameterMember, DecimalRangeValidator(0, 9)]
        private int n;

        [ParameterMember]
        private string[] tags;

        /// <summary>
        /// Bound to the multipart part named "file".
        /// </summary>
        [ParameterMember("file")]
        private HttpPostedFile file;

        [ConnectionMember("db")]
        private ICommonDbConnection db;

        protected override object Execute()
        {
            return new Dictionary<string, object>
            {
                { "n", n },
                { "tags", tags },
                { "file", file == null ? null : new StreamReader(file.InputStream).ReadToEnd() },
                { "db", db.ConnectionString },
            };
        }
    }

    /// <summary>
    /// A caller without the admin role gets 403 before Execute runs.
    /// </summary>
    [Role("admin")]
    public class AdminServiceMethod : ServiceMethod<string>
    {
        protected override string Execute()
        {
            return User.Identity.Name;
        }
    }

    public class SignInServiceMethod : ServiceMethod<string>
    {
        protected override string Execute()
        {
            // Marking the context makes the error answer carry status 401 in its JSON, while the
            // HTTP status stays 403.
            ServiceErrorHandlerModule.MarkNeedAuthorization(Context);
            throw new HttpException(403, "Forbidden");
        }
    }

    // Expands the {web.*} variables of the template.
    public class VariablesServiceMethod : ServiceMethod<string>
    {
        /// <summary>
        /// Required, so a request without template gets 400.
        /// </summary>
        [ParameterMember(IsRequired = true)]
        private string template;

        protected override string Execute()
        {
            return new VariableString(template).Expand(WebConfigurationVariableResolver.Default);
        }
    }

    // Signs a request in as the user of its X-User header, in the roles of X-Roles.
    public class TestUserModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) =>
            {
                HttpContext context = ((HttpApplication)sender).Context;
                string user = context.Request.Headers["X-User"];
                if (user != null)
                    context.User = new GenericPrincipal(new GenericIdentity(user), context.Request.Headers["X-Roles"].Split(','));
            };
        }

        public void Dispose()
        {
        }
    }
}
