/*
 * Supplies the SQLite side of the security tests. SecurityDatabase creates the tables from the
 * statement template. ProviderSql runs one named statement from that template inside the caller's
 * transaction. The membership, role and profile providers override only the storage methods, and
 * each of those receives the transaction from its base class and runs its statements through
 * ProviderSql.
 */
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Tests.Data;
using EvvaVik.ZalriNia.Framework.Web.Profile;
using EvvaVik.ZalriNia.Framework.Web.Security;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    // The derived providers an application writes: the storage overloads over SQLite, with the
    // statements of Resources/Web/Security/Providers.st (configured as sqlTemplatePath).
    internal static class SecurityDatabase
    {
        /// <summary>
        /// The same path is passed to each provider as sqlTemplatePath, so the tables and the
        /// statements come from one template.
        /// </summary>
        internal const string TemplatePath = "resource:EvvaVik.ZalriNia.Framework.Tests/EvvaVik.ZalriNia.Framework.Tests.Resources.Web.Security.Providers.st";

        internal static void Create()
        {
            // The tables go under the "security" connection name that every provider here is
            // configured with.
            Db.CreateTables("security", TemplatePath);
        }
    }

    internal static class ProviderSql
    {
        /// <summary>
        /// The pairs alternate name and value: ("UserName", "ann", "RoleName", "admin") adds two
        /// parameters. A scalar call returns the first column of the first row, and any other call
        /// returns the affected row count.
        /// </summary>
        internal static object Execute(ICommonDbTransaction transaction, string name, bool scalar, params object[] namesAndValues)
        {
            using (ICommonDbCommand command = transaction.CreateCommand(name))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                    command.Parameters.Add((string)namesAndValues[i], namesAndValues[i + 1]);
                return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
            }
        }
    }

    public class SQLiteMembershipProvider : CommonDbMembershipProvider
    {
        public override MembershipUser CreateUser(ICommonDbTransaction transaction, string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            // An existing stored password marks the user name as taken within this application.
            if (GetStoredPassword(transaction, username) != null)
            {
                status = MembershipCreateStatus.DuplicateUserName;
                return null;
            }
            // The password is stored as EncodePassword returns it for the configured format, which
            // is plain for Clear.
            ProviderSql.Execute(transaction, "InsertUser", false, "ApplicationName", ApplicationName, "UserName", username, "Password", EncodePassword(password));
            status = MembershipCreateStatus.Success;
            // The returned user is built in memory from the arguments with the current time for
            // its dates and is not read back from the table.
            return new MembershipUser(Name, username, null, email, null, null, isApproved, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.MinValue);
        }

        public override bool ValidateUser(ICommonDbTransaction transaction, string userName, string password)
        {
            string stored = GetStoredPassword(transaction, userName);
            // An unknown user yields false without any comparison.
            return stored != null && ComparePassword(password, stored);
        }

        public override bool ChangePassword(ICommonDbTransaction transaction, string username, string oldPassword, string newPassword)
        {
            // The old password is checked in the same transaction before the update.
            if (!ValidateUser(transaction, username, oldPassword))
                return false;
            ProviderSql.Execute(transaction, "UpdatePassword", false, "ApplicationName", ApplicationName, "UserName", username, "Password", EncodePassword(newPassword));
            return true;
        }

        public override string GetPassword(ICommonDbTransaction transaction, string username, string answer)
        {
            // For the Hashed format the test expects NotSupportedException from this call.
            return DecodePassword(GetStoredPassword(transaction, username));
        }

        internal string GetStoredPassword(ICommonDbTransaction transaction, string username)
        {
            // The "as string" cast turns a missing row or a non-string result into null, which
            // callers treat as no such user.
            return ProviderSql.Execute(transaction, "GetPassword", true, "ApplicationName", ApplicationName, "UserName", username) as string;
        }
    }

    public class SQLiteRoleProvider : CommonDbRoleProvider
    {
        public override void CreateRole(ICommonDbTransaction transaction, string roleName)
        {
            ProviderSql.Execute(transaction, "InsertRole", false, "RoleName", roleName);
        }

        public override bool RoleExists(ICommonDbTransaction transaction, string roleName)
        {
            // The scalar is converted with Convert.ToInt64, so any numeric type it comes back as
            // can be compared with zero.
            return Convert.ToInt64(ProviderSql.Execute(transaction, "RoleExists", true, "RoleName", roleName)) > 0;
        }

        // Like the standard providers, an unknown role refuses the whole call.
        public override void AddUsersToRoles(ICommonDbTransaction transaction, string[] usernames, string[] roleNames)
        {
            // Each role is checked just before its users are inserted, so with roles {"admin",
            // "missing"} the admin rows are already written when the exception is thrown, and only
            // the caller's transaction undoes them.
            foreach (string roleName in roleNames)
            {
                if (!RoleExists(transaction, roleName))
                    throw new ProviderException("Unknown role " + roleName);
                foreach (string username in usernames)
                    ProviderSql.Execute(transaction, "InsertUserInRole", false, "UserName", username, "RoleName", roleName);
            }
        }

        public override void RemoveUsersFromRoles(ICommonDbTransaction transaction, string[] usernames, string[] roleNames)
        {
            // There is no existence check, so a delete runs for every user and role pair.
            foreach (string roleName in roleNames)
                foreach (string username in usernames)
                    ProviderSql.Execute(transaction, "DeleteUserInRole", false, "UserName", username, "RoleName", roleName);
        }

        public override bool IsUserInRole(ICommonDbTransaction transaction, string username, string roleName)
        {
            return Convert.ToInt64(ProviderSql.Execute(transaction, "IsUserInRole", true, "UserName", username, "RoleName", roleName)) > 0;
        }
    }

    public class SQLiteProfileProvider : CommonDbProfileProvider
    {
        public override SettingsPropertyValueCollection GetPropertyValues(ICommonDbTransaction transaction, SettingsContext context, SettingsPropertyCollection collection)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            // Every requested property gets a value object, whether or not a row exists for it.
            foreach (SettingsProperty property in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                object stored = ProviderSql.Execute(transaction, "GetProperty", true, "UserName", context["UserName"], "Name", property.Name);
                // Only a stored string is taken as the serialized value, so a property without a
                // row keeps the value it was created with.
                if (stored is string)
                {
                    value.SerializedValue = stored;
                    // Marking the value as not deserialized makes it deserialize from
                    // SerializedValue when read.
                    value.Deserialized = false;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(ICommonDbTransaction transaction, SettingsContext context, SettingsPropertyValueCollection collection)
        {
            foreach (SettingsPropertyValue value in collection)
            {
                // Only values changed in this request are written.
                if (value.IsDirty)
                    ProviderSql.Execute(transaction, "SetProperty", false, "UserName", context["UserName"], "Name", value.Name, "Value", value.SerializedValue);
            }
        }
    }
}
