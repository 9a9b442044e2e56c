using System;
using System.Globalization;
using System.Web;
using EvvaVik.ZalriNia.Framework.Web.Security;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    // security.axd of the test site: runs the cookie helper named by ?action, sets the profile's
    // Color from ?color, and answers with the signed-in user and the Color.
    public class SecurityHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            switch (context.Request.QueryString["action"])
            {
                case "rewrite":
                    // ?age: minutes since the ticket was issued.
                    DateTime issueDate = DateTime.Now.AddMinutes(-Int32.Parse(context.Request.QueryString["age"], CultureInfo.InvariantCulture));
                    WebSecurityUtility.RewriteFormsAuthenticationCookie("ann", issueDate, null, true, null, null);
                    break;
                case "renew":
                    WebSecurityUtility.RenewFormsAuthenticationCookieIfOld();
                    break;
                case "remove":
                    WebSecurityUtility.RemoveFormsAuthenticationCookie();
                    break;
            }
            string color = context.Request.QueryString["color"];
            if (color != null)
                context.Profile["Color"] = color;
            context.Response.Write(context.User.Identity.Name + "|" + context.Profile["Color"]);
        }
    }
}
