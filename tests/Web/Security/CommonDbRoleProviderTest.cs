/*
 * Tests SQLiteRoleProvider through the public role methods of CommonDbRoleProvider, which call the
 * derived storage overloads. Each call runs in a transaction, so a call that throws partway leaves
 * no rows behind. The test also checks that a call with no derived overload is reported and that
 * null arguments are refused.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    [TestFixture]
    public class CommonDbRoleProviderTest
    {
        [OneTimeSetUp]
        public void CreateTables()
        {
            SecurityDatabase.Create();
        }

        [Test]
        public void AddRemoveAndIsInRoleCommitOrRollBack()
        {
            SQLiteRoleProvider provider = new SQLiteRoleProvider();
            provider.Initialize(null, new NameValueCollection { { "connectionStringName", "security" }, { "sqlTemplatePath", SecurityDatabase.TemplatePath } });
            // Creates the role that the later adds and removes rely on.
            provider.CreateRole("admin");
            provider.AddUsersToRoles(new[] { "ann" }, new[] { "admin" });
            Assert.That(provider.IsUserInRole("ann", "admin"), Is.True);

            // The unknown role throws after bob was added to admin: the transaction rolls it back.
            Assert.Throws<ProviderException>(() => provider.AddUsersToRoles(new[] { "bob" }, new[] { "admin", "missing" }));
            Assert.That(provider.IsUserInRole("bob", "admin"), Is.False);

            provider.RemoveUsersFromRoles(new[] { "ann" }, new[] { "admin" });
            // Removal deletes the user and role pair, so the check turns false.
            Assert.That(provider.IsUserInRole("ann", "admin"), Is.False);

            // A storage overload that the derived provider does not supply, and the argument checks.
            StringAssert.Contains("GetAllRoles", Assert.Throws<ProviderException>(() => provider.GetAllRoles()).Message);
            Assert.Throws<ArgumentNullException>(() => provider.IsUserInRole(null, "admin"));
            Assert.Throws<ArgumentNullException>(() => provider.AddUsersToRoles(new[] { "ann" }, null));
        }
    }
}
