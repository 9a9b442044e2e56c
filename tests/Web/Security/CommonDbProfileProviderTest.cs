/*
 * Checks the argument validation of SQLiteProfileProvider's profile queries on the security
 * tables. An empty user name pattern is refused with ArgumentException. A page size of zero is
 * refused as out of range.
 */
using System;
using System.Collections.Specialized;
using System.Web.Profile;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    [TestFixture]
    public class CommonDbProfileProviderTest
    {
        [OneTimeSetUp]
        public void CreateTables()
        {
            SecurityDatabase.Create();
        }

        [Test]
        public void ProfileQueriesCheckTheirArguments()
        {
            // Saving and reading properties runs hosted (WebSecurityUtilityTest).
            SQLiteProfileProvider provider = new SQLiteProfileProvider();
            provider.Initialize(null, new NameValueCollection { { "connectionStringName", "security" }, { "sqlTemplatePath", SecurityDatabase.TemplatePath } });
            int total;
            Assert.Throws<ArgumentException>(() => provider.FindProfilesByUserName(ProfileAuthenticationOption.All, String.Empty, 0, 10, out total));
            // The arguments are page index 0 and page size 0.
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.GetAllProfiles(ProfileAuthenticationOption.All, 0, 0, out total));
        }
    }
}
