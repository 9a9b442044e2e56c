/*
 * Runs the forms-authentication cookie helpers, the profile and the Encrypted membership format
 * inside a hosted test site. OneTimeSetUp builds the site from entries, hosts it in memory at "/",
 * and creates the security tables inside the site's AppDomain. The entries are an App_Data folder,
 * the Web.config resource and the files of the test bin directory copied under Bin. Requests reach
 * security.axd through the Request helper. That helper sends an optional cookie and returns the
 * Set-Cookie header along with the body.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Tests.Web.Hosting;
using EvvaVik.ZalriNia.Framework.Web.Hosting;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    // The test site (Resources/Web/Security/Web.config): forms authentication and a fixed machine
    // key; security.axd (SecurityHandler) runs the cookie helpers and reads the profile.
    [TestFixture]
    public class WebSecurityUtilityTest
    {
        private InMemoryWebServer server;
        /// <summary>
        /// Kept for running code inside the site's AppDomain.
        /// </summary>
        private WebApplicationHost host;

        [OneTimeSetUp]
        public void StartSite()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            var entries = new List<WebApplicationEntry>
            {
                new WebApplicationEntry("App_Data"),
                new WebApplicationEntry("Web.config", typeof(WebSecurityUtilityTest).Assembly, "EvvaVik.ZalriNia.Framework.Tests.Resources.Web.Security.Web.config"),
            };
            // The "*.dll*" pattern also picks up files whose names continue after ".dll".
            foreach (string file in Directory.GetFiles(bin, "*.dll*"))
                entries.Add(new WebApplicationEntry(Path.Combine("Bin", Path.GetFileName(file)), () => File.OpenRead(file)));
            server = new InMemoryWebServer("/", WebApplicationEnvironment.Create(Path.Combine(bin, "SecuritySite"), entries.ToArray()));
            host = server.WebApplicationHost;
            // The tables are created inside the site's AppDomain, where the site's providers run.
            host.AppDomain.DoCallBack(SecurityDatabase.Create);
        }

        [OneTimeTearDown]
        public void StopSite()
        {
            server.Close();
        }

        [Test]
        public void CookieIsWrittenRenewedWhenOldAndRemoved()
        {
            string setCookie;
            Request("action=rewrite&age=0", null, out setCookie);
            StringAssert.StartsWith("auth=", setCookie);
            StringAssert.Contains("path=/", setCookie);
            StringAssert.Contains("HttpOnly", setCookie);
            // Only the date part of the three-month expiry is compared.
            StringAssert.Contains("expires=" + DateTime.UtcNow.AddMonths(3).ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture), setCookie);
            // The part before the first ';' is the name=value pair to send back.
            string cookie = setCookie.Split(';')[0];

            // FormsAuthentication reads the ticket; a fresh one is not renewed.
            Assert.That(Request("action=renew", cookie, out setCookie), Does.StartWith("ann|"));
            Assert.That(setCookie, Is.Null);

            // A ticket past half its 30 minutes is.
            Request("action=rewrite&age=20", null, out setCookie);
            string oldCookie = setCookie.Split(';')[0];
            Assert.That(Request("action=renew", oldCookie, out setCookie), Does.StartWith("ann|"));
            StringAssert.StartsWith("auth=", setCookie);
            // Renewal issues a new value, not the same cookie again.
            Assert.That(setCookie.Split(';')[0], Is.Not.EqualTo(oldCookie));

            // An expired ticket is not renewed into a fresh cookie.
            Request("action=rewrite&age=40", null, out setCookie);
            // At 40 minutes the ticket is past its 30 minutes.
            Request("action=renew", setCookie.Split(';')[0], out setCookie);
            Assert.That(setCookie, Is.Null);

            Request("action=remove", cookie, out setCookie);
            // Removal overwrites the cookie with an expiry date in the past.
            StringAssert.Contains("expires=Tue, 12 Oct 1999", setCookie);
        }

        [Test]
        public void ProfilePropertiesAreSavedAndReadBackInRequests()
        {
            string setCookie;
            Request("action=rewrite&age=0", null, out setCookie);
            string cookie = setCookie.Split(';')[0];
            // Before any save, the response reports "none" for Color.
            Assert.That(Request(String.Empty, cookie, out setCookie), Is.EqualTo("ann|none"));
            Assert.That(Request("color=green", cookie, out setCookie), Is.EqualTo("ann|green"));
            Assert.That(Request(String.Empty, cookie, out setCookie), Is.EqualTo("ann|green"));
        }

        [Test]
        public void EncryptedPasswordsUseTheSiteMachineKey()
        {
            // The shared routine runs in the site's domain, where Membership.Provider comes from
            // the site's Web.config and must be a SQLiteMembershipProvider for the cast to
            // succeed.
            host.AppDomain.DoCallBack(CreateValidateAndChangeEncryptedPassword);
        }

        private static void CreateValidateAndChangeEncryptedPassword()
        {
            CommonDbMembershipProviderTest.CreateValidateAndChangePassword((SQLiteMembershipProvider)Membership.Provider);
        }

        private string Request(string query, string cookie, out string setCookie)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://localhost/security.axd?" + query);
            if (cookie != null)
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            HttpWebResponse response = server.Request(request);
            // Null when the response sets no cookie.
            setCookie = response.Headers[HttpResponseHeader.SetCookie];
            return Http.ReadBody(response);
        }
    }
}
