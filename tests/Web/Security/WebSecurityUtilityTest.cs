using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Test;
using EvvaVik.ZalriNia.Framework.Web.Security;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    // The test site (Resources/Web/Security/Web.config): forms authentication and a fixed machine
    // key; security.axd (SecurityHandler) runs the cookie helpers and reads the profile.
    [TestFixture]
    public class WebSecurityUtilityTest
    {
        private InMemoryWebServer server;

        [OneTimeSetUp]
        public void StartSite()
        {
            Assembly tests = typeof(WebSecurityUtilityTest).Assembly;
            string bin = Path.GetDirectoryName(tests.Location);
            WebApplicationEnvironment environment = WebApplicationEnvironment.Create(Path.Combine(bin, "SecuritySite"),
                new WebApplicationEntry("Web.config", tests, "EvvaVik.ZalriNia.Framework.Tests.Resources.Web.Security.Web.config"),
                new WebApplicationEntry("App_Data"),
                new WebApplicationEntry(tests),
                new WebApplicationEntry(typeof(DataManager).Assembly),
                new WebApplicationEntry(typeof(WebSecurityUtility).Assembly),
                new WebApplicationEntry(typeof(System.Data.SQLite.SQLiteConnection).Assembly),
                new WebApplicationEntry(Path.Combine("Bin", "System.Data.SQLite.dll.config"), () => File.OpenRead(Path.Combine(bin, "System.Data.SQLite.dll.config"))),
                new WebApplicationEntry(typeof(Assert).Assembly));
            server = new InMemoryWebServer("/", environment);
            server.WebApplicationHost.AppDomain.DoCallBack(SecurityDatabase.Create);
        }

        [OneTimeTearDown]
        public void StopSite()
        {
            server.Dispose();
        }

        [Test]
        public void CookieIsWrittenRenewedWhenOldAndRemoved()
        {
            string setCookie;
            Request("action=rewrite&age=0", null, out setCookie);
            StringAssert.StartsWith("auth=", setCookie);
            StringAssert.Contains("path=/", setCookie);
            StringAssert.Contains("HttpOnly", setCookie);
            StringAssert.Contains("expires=" + DateTime.UtcNow.AddMonths(3).ToString("ddd, dd MMM yyyy", CultureInfo.InvariantCulture), setCookie);
            string cookie = setCookie.Split(';')[0];

            // FormsAuthentication reads the ticket; a fresh one is not renewed.
            Assert.That(Request("action=renew", cookie, out setCookie), Does.StartWith("ann|"));
            Assert.That(setCookie, Is.Null);

            // A ticket past half its 30 minutes is.
            Request("action=rewrite&age=20", null, out setCookie);
            string oldCookie = setCookie.Split(';')[0];
            Assert.That(Request("action=renew", oldCookie, out setCookie), Does.StartWith("ann|"));
            StringAssert.StartsWith("auth=", setCookie);
            Assert.That(setCookie.Split(';')[0], Is.Not.EqualTo(oldCookie));

            Request("action=remove", cookie, out setCookie);
            StringAssert.Contains("expires=Tue, 12 Oct 1999", setCookie);
        }

        [Test]
        public void ProfilePropertiesAreSavedAndReadBackInRequests()
        {
            string setCookie;
            Request("action=rewrite&age=0", null, out setCookie);
            string cookie = setCookie.Split(';')[0];
            Assert.That(Request(String.Empty, cookie, out setCookie), Is.EqualTo("ann|none"));
            Assert.That(Request("color=green", cookie, out setCookie), Is.EqualTo("ann|green"));
            Assert.That(Request(String.Empty, cookie, out setCookie), Is.EqualTo("ann|green"));
        }

        [Test]
        public void EncryptedPasswordsUseTheSiteMachineKey()
        {
            server.WebApplicationHost.AppDomain.DoCallBack(CreateValidateAndChangeEncryptedPassword);
        }

        private static void CreateValidateAndChangeEncryptedPassword()
        {
            CommonDbMembershipProviderTest.CreateValidateAndChangePassword((SQLiteMembershipProvider)Membership.Provider);
        }

        private string Request(string query, string cookie, out string setCookie)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(server.BaseUri, "security.axd?" + query));
            if (cookie != null)
                request.Headers[HttpRequestHeader.Cookie] = cookie;
            using (HttpWebResponse response = server.Request(request))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                setCookie = response.Headers[HttpResponseHeader.SetCookie];
                return reader.ReadToEnd();
            }
        }
    }
}
