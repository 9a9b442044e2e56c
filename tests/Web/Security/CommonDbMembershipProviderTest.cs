/*
 * Tests SQLiteMembershipProvider, which supplies the storage overloads that
 * CommonDbMembershipProvider calls. The tables are created once for the fixture. CreateProvider
 * initializes a provider for one password format and uses the format string as both provider name
 * and applicationName, so each format keeps its own users in the shared tables. The create,
 * validate and change routine is shared with the hosted test for the Encrypted format.
 * GetStoredPassword reads the raw stored column, which lets the tests see how each format encodes
 * the password.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Data;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    // Outside a hosted application Mono's System.Web reads only machine.config (no membership
    // providers, an AutoGenerate machine key), so the providers here are initialized with the
    // attributes a configuration would give them.
    [TestFixture]
    public class CommonDbMembershipProviderTest
    {
        [OneTimeSetUp]
        public void CreateTables()
        {
            SecurityDatabase.Create();
        }

        [TestCase("Clear")]
        [TestCase("Hashed")]
        public void CreateValidateAndChangePassword(string format)
        {
            // Since applicationName is the format, "ann" is created once under "Clear" and once
            // under "Hashed" without clashing.
            CreateValidateAndChangePassword(CreateProvider(format));
        }

        // Also run for the Encrypted format in the hosted site (WebSecurityUtilityTest).
        internal static void CreateValidateAndChangePassword(SQLiteMembershipProvider provider)
        {
            MembershipCreateStatus status;
            // Email, question, answer and provider key are left null, and the user is approved.
            Assert.That(provider.CreateUser("ann", "first#1", null, null, null, true, null, out status).UserName, Is.EqualTo("ann"));
            Assert.That(status, Is.EqualTo(MembershipCreateStatus.Success));

            // Only the clear format stores the password as given; a hashed one cannot be decoded.
            Assert.That(GetStoredPassword(provider, "ann") == "first#1", Is.EqualTo(provider.PasswordFormat == MembershipPasswordFormat.Clear));
            if (provider.PasswordFormat == MembershipPasswordFormat.Hashed)
                Assert.Throws<NotSupportedException>(() => provider.GetPassword("ann", null));
            else
                Assert.That(provider.GetPassword("ann", null), Is.EqualTo("first#1"));

            Assert.That(provider.ValidateUser("ann", "first#1"), Is.True);
            // A password differing only in case is refused.
            Assert.That(provider.ValidateUser("ann", "First#1"), Is.False);
            // A wrong old password returns false and leaves "first#1" in place.
            Assert.That(provider.ChangePassword("ann", "wrong", "second#2"), Is.False);
            Assert.That(provider.ChangePassword("ann", "first#1", "second#2"), Is.True);
            Assert.That(provider.ValidateUser("ann", "second#2"), Is.True);
            Assert.That(provider.ValidateUser("ann", "first#1"), Is.False);
        }

        [Test]
        public void RefusedPasswordAndDuplicateUserStoreNothing()
        {
            SQLiteMembershipProvider provider = CreateProvider("Hashed");
            // Cancels any password shorter than 6 characters, so "abc" is refused at creation.
            provider.ValidatingPassword += (sender, e) => e.Cancel = e.Password.Length < 6;
            MembershipCreateStatus status;
            Assert.That(provider.CreateUser("bob", "abc", null, null, null, true, null, out status), Is.Null);
            Assert.That(status, Is.EqualTo(MembershipCreateStatus.InvalidPassword));
            // The refused user left no row, so nothing is stored under "bob".
            Assert.That(GetStoredPassword(provider, "bob"), Is.Null);

            provider.CreateUser("bob", "abcdef", null, null, null, true, null, out status);
            // A second "bob" is refused because a stored password already exists for that name.
            Assert.That(provider.CreateUser("bob", "ghijkl", null, null, null, true, null, out status), Is.Null);
            Assert.That(status, Is.EqualTo(MembershipCreateStatus.DuplicateUserName));

            // A cancelled new password on change throws instead of returning false, and the old
            // password keeps working.
            Assert.Throws<ProviderException>(() => provider.ChangePassword("bob", "abcdef", "xy"));
            Assert.That(provider.ValidateUser("bob", "abcdef"), Is.True);
        }

        [Test]
        public void InitializeReadsTheStandardAttributesAndRefusesBadOnes()
        {
            SQLiteMembershipProvider provider = new SQLiteMembershipProvider();
            // The format value is given in lower case, and minRequiredNonalphanumericCharacters is
            // read as an integer.
            provider.Initialize("any", new NameValueCollection { { "connectionStringName", "security" }, { "passwordFormat", "clear" }, { "minRequiredNonalphanumericCharacters", "3" } });
            Assert.That(provider.PasswordFormat, Is.EqualTo(MembershipPasswordFormat.Clear));
            Assert.That(provider.MinRequiredNonAlphanumericCharacters, Is.EqualTo(3));

            // No configuration at all names the missing connection.
            StringAssert.Contains("connectionStringName", Assert.Throws<ProviderException>(() => new SQLiteMembershipProvider().Initialize(null, null)).Message);
            // A format name outside the known set is refused.
            Assert.Throws<ProviderException>(() => CreateProvider("Scrambled"));
            // machine.config's machine key is AutoGenerate.
            StringAssert.Contains("AutoGenerate", Assert.Throws<ProviderException>(() => CreateProvider("Encrypted")).Message);
        }

        private static SQLiteMembershipProvider CreateProvider(string format)
        {
            SQLiteMembershipProvider provider = new SQLiteMembershipProvider();
            // The provider name, applicationName and passwordFormat all come from the same format
            // string.
            provider.Initialize(format, new NameValueCollection { { "connectionStringName", "security" }, { "sqlTemplatePath", SecurityDatabase.TemplatePath }, { "applicationName", format }, { "passwordFormat", format } });
            return provider;
        }

        private static string GetStoredPassword(SQLiteMembershipProvider provider, string username)
        {
            // The stored column is read through the provider's own connection name, template and
            // statement, inside a transaction as the storage overloads require.
            using (ICommonDbConnection connection = DataManager.CreateConnection(provider.ConnectionStringName, provider.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                return provider.GetStoredPassword(transaction, username);
            }
        }
    }
}
