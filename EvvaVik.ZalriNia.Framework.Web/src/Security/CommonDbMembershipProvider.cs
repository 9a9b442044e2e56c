using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Security;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Security;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Security
{
    /// <summary>Represents a custom membership provider that uses a database with SQL template to store user names and passwords.</summary>
    public class CommonDbMembershipProvider : MembershipProvider
    {
        /// <summary>
        /// Settings are filled once by Initialize from the provider's configuration attributes and
        /// are read-only afterwards, except the application name. The storage work is left to
        /// derived classes, which override the overloads taking an ICommonDbTransaction.
        /// </summary>
        private String applicationName;
        private Boolean enablePasswordReset;
        private Boolean enablePasswordRetrieval;
        private Boolean requiresQuestionAndAnswer;
        private Boolean requiresUniqueEmail;
        private Int32 maxInvalidPasswordAttempts;
        private Int32 passwordAttemptWindow;
        private MembershipPasswordFormat passwordFormat;
        private Int32 minRequiredNonAlphanumericCharacters;
        private Int32 minRequiredPasswordLength;
        private String passwordStrengthRegularExpression;
        private String connectionStringName;
        /// <summary>
        /// Stays null when no sqlTemplatePath is configured, and is passed on as null to
        /// DataManager.CreateConnection.
        /// </summary>
        private SqlTemplate sqlTemplate;
        /// <summary>
        /// Kept only so ValidateFields can inspect the decryption key setting.
        /// </summary>
        private MachineKeySection machineKeySection;

        /// <summary>Gets or sets the name of the application using the custom membership provider.</summary>
        /// <returns>Returns the name of the application using the custom membership provider.</returns>
        public override String ApplicationName
        {
            // Defaults to the application's virtual path when the applicationName attribute is
            // absent.
            get { return this.applicationName; }
            set { this.applicationName = value; }
        }

        /// <summary>Indicates whether the membership provider is configured to allow users to reset thier passwords.</summary>
        /// <returns>true if the membership provider supports password reset; otherwise, false. The default is true.</returns>
        public override Boolean EnablePasswordReset
        {
            get { return this.enablePasswordReset; }
        }

        /// <summary>Indicates whether the membership provider is configured to allow users to retrieve thier passwords.</summary>
        /// <returns>true if the membership provider is configured to support password retrieval; otherwise, false. The default is true.</returns>
        public override Boolean EnablePasswordRetrieval
        {
            get { return this.enablePasswordRetrieval; }
        }

        /// <summary>Gets a value indicating whether the membership provider is configured to require the user to answer a password question for password reset and retrieval.</summary>
        /// <returns>true if a password answer is required for password reset and retrieval; otherwise, false. The default is false.</returns>
        public override Boolean RequiresQuestionAndAnswer
        {
            get { return this.requiresQuestionAndAnswer; }
        }

        /// <summary>Gets a value indicating whether the membership provider is configured to require a unique e-mail address for each user name.</summary>
        /// <returns>true if the membership provider requires a unique e-mail address; otherwise, false. The default is true.</returns>
        public override Boolean RequiresUniqueEmail
        {
            get { return this.requiresUniqueEmail; }
        }

        /// <summary>Gets the number of invalid password or password-answer attempts allowed before the membership user is locked out.</summary>
        /// <returns>The number of invalid password or password-answer attempts allowed before the membership user is locked out.</returns>
        public override Int32 MaxInvalidPasswordAttempts
        {
            get { return this.maxInvalidPasswordAttempts; }
        }

        /// <summary>Gets the number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.</summary>
        /// <returns>The number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.</returns>
        public override Int32 PasswordAttemptWindow
        {
            get { return this.passwordAttemptWindow; }
        }

        /// <summary>Gets a value indicating the format for storing passwords in the membership data store.</summary>
        /// <returns>One of the <see cref="T:System.Web.Security.MembershipPasswordFormat" /> values indicating the format for storing passwords in the data store.</returns>
        public override MembershipPasswordFormat PasswordFormat
        {
            get { return this.passwordFormat; }
        }

        /// <summary>Gets the minimum number of special characters that must be present in a valid password.</summary>
        /// <returns>The minimum number of special characters that must be present in a valid password.</returns>
        public override Int32 MinRequiredNonAlphanumericCharacters
        {
            get { return this.minRequiredNonAlphanumericCharacters; }
        }

        /// <summary>Gets the minimum length required for a password.</summary>
        /// <returns>The minimum length required for a password.</returns>
        public override Int32 MinRequiredPasswordLength
        {
            get { return this.minRequiredPasswordLength; }
        }

        /// <summary>Gets the regular expression used to evaluate a password.</summary>
        /// <returns>A regular expression used to evaluate a password.</returns>
        public override String PasswordStrengthRegularExpression
        {
            get { return this.passwordStrengthRegularExpression; }
        }

        /// <summary>Gets the name of the configured database connection.</summary>
        /// <returns>The name of the configured database connection.</returns>
        public virtual String ConnectionStringName
        {
            get { return this.connectionStringName; }
        }

        /// <summary>Gets the configured SQL template.</summary>
        /// <returns>The configured SQL template.</returns>
        public virtual SqlTemplate SqlTemplate
        {
            get { return this.sqlTemplate; }
        }

        /// <summary>Initializes the provider.</summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config"><see cref="T:System.Collections.Specialized.NameValueCollection" /> of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        public override void Initialize(String name, NameValueCollection config)
        {
            // The base Initialize rejects a null or empty name, so the type name is substituted
            // first. For example, an unnamed instance of this class becomes
            // "CommonDbMembershipProvider".
            if (String.IsNullOrEmpty(name))
                name = this.GetType().Name;

            if (config == null)
                config = new NameValueCollection();

            // Must run before InitializeFields. It sets this.Name, which the error messages built
            // during field parsing use.
            base.Initialize(name, config);

            // The machine key section has to be loaded before InitializeFields, because
            // ValidateFields reads it at the end of that call. Reversing these two steps would
            // dereference a null section.
            System.Configuration.Configuration cfg = WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath);
            this.machineKeySection = (MachineKeySection)cfg.GetSection("system.web/machineKey");

            // Any bad or missing setting throws here, so a provider that fails validation never
            // finishes initializing.
            this.InitializeFields(name, config);
        }

        /// <summary>Adds a new membership user to the data source.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the information for the newly created user.</returns>
        /// <param name="username">The user name for the new user.</param>
        /// <param name="password">The password for the new user.</param>
        /// <param name="email">The e-mail address for the new user.</param>
        /// <param name="passwordQuestion">The password question for the new user.</param>
        /// <param name="passwordAnswer">The password answer for the new user</param>
        /// <param name="isApproved">Whether or not the new user is approved to be validated.</param>
        /// <param name="providerUserKey">The unique identifier from the membership data source for the user.</param>
        /// <param name="status">A <see cref="T:System.Web.Security.MembershipCreateStatus" /> enumeration value indicating whether the user was created successfully.</param>
        public override MembershipUser CreateUser(String username, String password, String email, String passwordQuestion, String passwordAnswer, Boolean isApproved, Object providerUserKey, out MembershipCreateStatus status)
        {
            // An empty user name is not rejected here; only null is. Other checks are left to the
            // derived overload.
            if (username == null)
                throw new ArgumentNullException("username");

            Exception exception;
            // The password rules run before a connection is opened, so a rejected password never
            // touches the database. The handler's exception is discarded, and the caller only sees
            // the InvalidPassword status with a null user.
            if (this.ValidatePassword(username, password, true, out exception) == false)
            {
                status = MembershipCreateStatus.InvalidPassword;
                return null;
            }

            // Each public operation uses its own connection and transaction. Work done by the
            // derived overload is committed as one unit or not at all.
            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The derived overload sets status. It may return null with a failure status
                    // and still reach Commit, so whatever it wrote is committed.
                    MembershipUser result = this.CreateUser(transaction, username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey, out status);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    // The finally block runs on both success and exception. When the derived
                    // overload throws before Commit, the pending work is rolled back here. The
                    // IsAvailable check keeps Rollback from being called on a transaction that can
                    // no longer be used.
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Updates the password question and answer for a user in the data source.</summary>
        /// <returns>true if the password question and answer are updated successfully; otherwise, false.</returns>
        /// <param name="username">The user to change the password question and answer.</param>
        /// <param name="password">The password for the specified user.</param>
        /// <param name="newPasswordQuestion">The new password question for the specified user.</param>
        /// <param name="newPasswordAnswer">The new password answer for the specified user.</param>
        public override Boolean ChangePasswordQuestionAndAnswer(String username, String password, String newPasswordQuestion, String newPasswordAnswer)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The base overload throws a ProviderException, so a derived class must
                    // override it for this call to succeed.
                    Boolean result = this.ChangePasswordQuestionAndAnswer(transaction, username, password, newPasswordQuestion, newPasswordAnswer);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets the password for the specified user name from the data source.</summary>
        /// <returns>The password for the specified user name.</returns>
        /// <param name="username">The user to retrieve the password for.</param>
        /// <param name="answer">The password answer for the user.</param>
        public override String GetPassword(String username, String answer)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            // Retrieval is refused before any database work, using the enablePasswordRetrieval
            // setting (default true).
            if (this.EnablePasswordRetrieval == false)
                throw new NotSupportedException(Utility.Format(Resources.Provider_MembershipProvider_PasswordRetrievalIsDisabled, this.Name));

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // Any decoding of a stored password is up to the derived overload, for example
                    // through DecodePassword.
                    String result = this.GetPassword(transaction, username, answer);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Updates the password for the membership user in the data source.</summary>
        /// <returns>true if the password was updated successfully; otherwise, false.</returns>
        /// <param name="username">The user to update the password for.</param>
        /// <param name="oldPassword">The current password for the specified user.</param>
        /// <param name="newPassword">The new password for the specified user.</param>
        public override Boolean ChangePassword(String username, String oldPassword, String newPassword)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            Exception exception;
            // The same validation event as CreateUser is used, with isNewUser false. Unlike
            // CreateUser, a failure here throws instead of returning false.
            if (this.ValidatePassword(username, newPassword, false, out exception) == false)
            {
                // A handler can supply its own exception through FailureInformation, and it is
                // rethrown unchanged. Without one, a generic ProviderException is raised.
                if (exception != null)
                    throw exception;

                throw new ProviderException(Resources.Provider_MembershipProvider_PasswordCanotChangeForValidation);
            }

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The old password is not checked here; verifying it is left to the derived
                    // overload.
                    Boolean result = this.ChangePassword(transaction, username, oldPassword, newPassword);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Resets a user's password to a new, automatically generated password.</summary>
        /// <returns>The new password for the specified user.</returns>
        /// <param name="username">The user to reset the password for.</param>
        /// <param name="answer">The password answer for the specified user.</param>
        public override String ResetPassword(String username, String answer)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            // Reset is refused before a password is generated, using the enablePasswordReset
            // setting (default true).
            if (this.EnablePasswordReset == false)
                throw new NotSupportedException(Utility.Format(Resources.Provider_MembershipProvider_PasswordResetIsDisabled, this.Name));

            // The generated length is never below 8. With the default minimum of 7, the length is
            // 8; with a minimum of 12, it is 12. At least MinRequiredNonAlphanumericCharacters
            // non-alphanumeric characters are requested (default 1).
            String newPassword = Membership.GeneratePassword(Math.Max(this.MinRequiredPasswordLength, 8), this.MinRequiredNonAlphanumericCharacters);

            Exception exception;
            // The generated password still goes through the validating event, so a handler can
            // veto it. A veto throws before any database work.
            if (this.ValidatePassword(username, newPassword, false, out exception) == false)
            {
                if (exception != null)
                    throw exception;

                throw new ProviderException(Resources.Provider_MembershipProvider_PasswordCanotChangeForValidation);
            }

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The password is generated here and passed down. The value returned to the
                    // caller is whatever the derived overload returns.
                    String result = this.ResetPassword(transaction, username, answer, newPassword);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Updates information about a user in the data source.</summary>
        /// <param name="user">A <see cref="T:System.Web.Security.MembershipUser" /> object that represents the user to update and the updated information for the user.</param>
        public override void UpdateUser(MembershipUser user)
        {
            // Only the user object is checked for null. Its fields are taken as given.
            if (user == null)
                throw new ArgumentNullException("user");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    this.UpdateUser(transaction, user);
                    transaction.Commit();
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Verifies that the specified user name and password exist in the data source.</summary>
        /// <returns>true if the specified username and password are valid; otherwise, false.</returns>
        /// <param name="username">The name of the user to validate.</param>
        /// <param name="password">The password for the specified user.</param>
        public override Boolean ValidateUser(String username, String password)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The transaction is committed even when validation returns false. This lets
                    // the derived overload persist things such as failed-attempt counts.
                    Boolean result = this.ValidateUser(transaction, username, password);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Removes a lock on a user so the membership provider can validate their password and security question answer.</summary>
        /// <returns>true if the user was successfully unlocked; otherwise false.</returns>
        /// <param name="userName">The name of a user to unlock.</param>
        public override Boolean UnlockUser(String userName)
        {
            if (userName == null)
                throw new ArgumentNullException("userName");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // Commit happens whether or not the user was unlocked, so any partial changes
                    // made by the derived overload are kept.
                    Boolean result = this.UnlockUser(transaction, userName);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets user information from the data source based on the unique identifier for the membership user. </summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the specified user's information from the data source.</returns>
        /// <param name="providerUserKey">The unique identifier for the membership user to get information for.</param>
        /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
        public override MembershipUser GetUser(Object providerUserKey, Boolean userIsOnline)
        {
            // Only null is rejected. The key's type is not checked here and is handed to the
            // derived overload as is.
            if (providerUserKey == null)
                throw new ArgumentNullException("providerUserKey");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The userIsOnline flag can cause a write, such as a last-activity update in
                    // the derived overload. That is why even this lookup runs inside a committed
                    // transaction.
                    MembershipUser result = this.GetUser(transaction, providerUserKey, userIsOnline);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets information from the data source for a user. Provides an option to update the last-activity date/time stamp for the user.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the specified user's information from the data source.</returns>
        /// <param name="username">The name of the user to get information for.</param>
        /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
        public override MembershipUser GetUser(String username, Boolean userIsOnline)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // As with the key lookup, the lookup is committed so that any last-activity
                    // update made for userIsOnline is kept.
                    MembershipUser result = this.GetUser(transaction, username, userIsOnline);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets the user name associated with the specified e-mail address.</summary>
        /// <returns>The user name associated with the specified e-mail address. If no match is found, return null.</returns>
        /// <param name="email">The e-mail address to search for.</param>
        public override String GetUserNameByEmail(String email)
        {
            // The email is not checked for null. A null email is passed straight to the derived
            // overload.
            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    String result = this.GetUserNameByEmail(transaction, email);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Removes a user from the membership data source.</summary>
        /// <returns>true if the user was successfully deleted; otherwise, false.</returns>
        /// <param name="username">The name of the user to delete.</param>
        /// <param name="deleteAllRelatedData">true to delete data related for the user from the database; false to leave data related for the user in the database.</param>
        public override Boolean DeleteUser(String username, Boolean deleteAllRelatedData)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // Whether related data is removed depends entirely on how the derived overload
                    // handles deleteAllRelatedData.
                    Boolean result = this.DeleteUser(transaction, username, deleteAllRelatedData);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets a collection of all the users in the data source in pages of data.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        /// <exception cref="ArgumentOutOfRangeException">pageIndex</exception>
        /// <exception cref="ArgumentOutOfRangeException">pageSize</exception>
        public override MembershipUserCollection GetAllUsers(Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            // The page index is zero-based, so 0 is allowed and negative values are rejected.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, Resources.ArgumentOutOfRange_NeedNonNegNum);
            // A page size of 0 is rejected as well as negative sizes, so the derived overload
            // always receives at least 1.
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", pageSize, Resources.ArgumentOutOfRange_NeedPosNum);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // totalRecords is assigned only by the derived overload. When a range check
                    // above throws, it is never assigned.
                    MembershipUserCollection result = this.GetAllUsers(transaction, pageIndex, pageSize, out totalRecords);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets the number of users currently accessing the application.</summary>
        /// <returns>The number of users currently accessing the application.</returns>
        public override Int32 GetNumberOfUsersOnline()
        {
            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // This count is read inside a transaction like every other operation, and the
                    // transaction is committed even though nothing is written here.
                    Int32 result = this.GetNumberOfUsersOnline(transaction);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets a collection of membership users where the user name contains the specified user name to match.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        /// <exception cref="ArgumentOutOfRangeException">pageIndex</exception>
        /// <exception cref="ArgumentOutOfRangeException">pageSize</exception>
        public override MembershipUserCollection FindUsersByName(String usernameToMatch, Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            // These are the same range rules as GetAllUsers: the page index may be 0 or more, and
            // the page size must be at least 1.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", pageSize, Resources.ArgumentOutOfRange_NeedPosNum);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The match string, which may be null, is passed unchanged. The meaning of
                    // "contains" is up to the derived overload.
                    MembershipUserCollection result = this.FindUsersByName(transaction, usernameToMatch, pageIndex, pageSize, out totalRecords);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Gets a collection of membership users where the e-mail address contains the specified e-mail address to match.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="emailToMatch">The e-mail address to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        /// <exception cref="ArgumentOutOfRangeException">pageIndex</exception>
        /// <exception cref="ArgumentOutOfRangeException">pageSize</exception>
        public override MembershipUserCollection FindUsersByEmail(String emailToMatch, Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            // These are the same range rules as GetAllUsers: the page index may be 0 or more, and
            // the page size must be at least 1.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, Resources.ArgumentOutOfRange_NeedNonNegNum);
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", pageSize, Resources.ArgumentOutOfRange_NeedPosNum);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The match string, which may be null, is passed unchanged. The meaning of
                    // "contains" is up to the derived overload.
                    MembershipUserCollection result = this.FindUsersByEmail(transaction, emailToMatch, pageIndex, pageSize, out totalRecords);
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>Updates the password for the membership user in the data source.</summary>
        /// <returns>true if the password was updated successfully; otherwise, false.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The user to update the password for.</param>
        /// <param name="oldPassword">The current password for the specified user.</param>
        /// <param name="newPassword">The new password for the specified user.</param>
        public virtual Boolean ChangePassword(ICommonDbTransaction transaction, String userName, String oldPassword, String newPassword)
        {
            // Every transaction-taking overload below throws until a derived class overrides it.
            // The exception propagates through the public wrapper, whose finally block then rolls
            // back.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Adds a new membership user to the data source.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the information for the newly created user.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The user name for the new user.</param>
        /// <param name="password">The password for the new user.</param>
        /// <param name="email">The e-mail address for the new user.</param>
        /// <param name="passwordQuestion">The password question for the new user.</param>
        /// <param name="passwordAnswer">The password answer for the new user</param>
        /// <param name="isApproved">Whether or not the new user is approved to be validated.</param>
        /// <param name="providerUserKey">The unique identifier from the membership data source for the user.</param>
        /// <param name="status">A <see cref="T:System.Web.Security.MembershipCreateStatus" /> enumeration value indicating whether the user was created successfully.</param>
        public virtual MembershipUser CreateUser(ICommonDbTransaction transaction, String userName, String password, String email, String passwordQuestion, String passwordAnswer, Boolean isApproved, Object providerUserKey, out MembershipCreateStatus status)
        {
            // An out parameter must be assigned before the method leaves, even by throwing, so
            // status is set to ProviderError first.
            status = MembershipCreateStatus.ProviderError;
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Updates the password question and answer for a user in the data source.</summary>
        /// <returns>true if the password question and answer are updated successfully; otherwise, false.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The user to change the password question and answer.</param>
        /// <param name="password">The password for the specified user.</param>
        /// <param name="newPasswordQuestion">The new password question for the specified user.</param>
        /// <param name="newPasswordAnswer">The new password answer for the specified user.</param>
        public virtual Boolean ChangePasswordQuestionAndAnswer(ICommonDbTransaction transaction, String userName, String password, String newPasswordQuestion, String newPasswordAnswer)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets the password for the specified user name from the data source.</summary>
        /// <returns>The password for the specified user name.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The user to retrieve the password for.</param>
        /// <param name="answer">The password answer for the user.</param>
        public virtual String GetPassword(ICommonDbTransaction transaction, String userName, String answer)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Resets a user's password to the specified password.</summary>
        /// <returns>The new password for the specified user.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The user to reset the password for.</param>
        /// <param name="answer">The password answer for the specified user.</param>
        /// <param name="newPassword">The new password for the specified user.</param>
        public virtual String ResetPassword(ICommonDbTransaction transaction, String userName, String answer, String newPassword)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Updates information about a user in the data source.</summary>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="user">A <see cref="T:System.Web.Security.MembershipUser" /> object that represents the user to update and the updated information for the user.</param>
        public virtual void UpdateUser(ICommonDbTransaction transaction, MembershipUser user)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Verifies that the specified user name and password exist in the data source.</summary>
        /// <returns>true if the specified username and password are valid; otherwise, false.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The name of the user to validate.</param>
        /// <param name="password">The password for the specified user.</param>
        public virtual Boolean ValidateUser(ICommonDbTransaction transaction, String userName, String password)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Removes a lock on a user so the membership provider can validate their password and security question answer.</summary>
        /// <returns>true if the user was successfully unlocked; otherwise false.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The name of a user to unlock.</param>
        public virtual Boolean UnlockUser(ICommonDbTransaction transaction, String userName)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets user information from the data source based on the unique identifier for the membership user. </summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the specified user's information from the data source.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="providerUserKey">The unique identifier for the membership user to get information for.</param>
        /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
        public virtual MembershipUser GetUser(ICommonDbTransaction transaction, Object providerUserKey, Boolean userIsOnline)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets information from the data source for a user. Provides an option to update the last-activity date/time stamp for the user.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUser" /> object populated with the specified user's information from the data source.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The name of the user to get information for.</param>
        /// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user.</param>
        public virtual MembershipUser GetUser(ICommonDbTransaction transaction, String userName, Boolean userIsOnline)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets the user name associated with the specified e-mail address.</summary>
        /// <returns>The user name associated with the specified e-mail address. If no match is found, return null.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="email">The e-mail address to search for.</param>
        public virtual String GetUserNameByEmail(ICommonDbTransaction transaction, String email)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Removes a user from the membership data source.</summary>
        /// <returns>true if the user was successfully deleted; otherwise, false.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="userName">The name of the user to delete.</param>
        /// <param name="deleteAllRelatedData">true to delete data related for the user from the database; false to leave data related for the user in the database.</param>
        public virtual Boolean DeleteUser(ICommonDbTransaction transaction, String userName, Boolean deleteAllRelatedData)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets a collection of all the users in the data source in pages of data.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        public virtual MembershipUserCollection GetAllUsers(ICommonDbTransaction transaction, Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets the number of users currently accessing the application.</summary>
        /// <returns>The number of users currently accessing the application.</returns>
        /// <param name="transaction">The current database transaction.</param>
        public virtual Int32 GetNumberOfUsersOnline(ICommonDbTransaction transaction)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets a collection of membership users where the user name contains the specified user name to match.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="usernameToMatch">The user name to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        public virtual MembershipUserCollection FindUsersByName(ICommonDbTransaction transaction, String usernameToMatch, Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Gets a collection of membership users where the e-mail address contains the specified e-mail address to match.</summary>
        /// <returns>A <see cref="T:System.Web.Security.MembershipUserCollection" /> collection that contains a page of <paramref name="pageSize" /><see cref="T:System.Web.Security.MembershipUser" /> objects beginning at the page specified by <paramref name="pageIndex" />.</returns>
        /// <param name="transaction">The current database transaction.</param>
        /// <param name="emailToMatch">The e-mail address to search for.</param>
        /// <param name="pageIndex">The index of the page of results to return. <paramref name="pageIndex" /> is zero-based.</param>
        /// <param name="pageSize">The size of the page of results to return.</param>
        /// <param name="totalRecords">The total number of matched users.</param>
        public virtual MembershipUserCollection FindUsersByEmail(ICommonDbTransaction transaction, String emailToMatch, Int32 pageIndex, Int32 pageSize, out Int32 totalRecords)
        {
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>Verifies that the specified user name and password exist in the data source.</summary>
        /// <returns>true if the specified username and password are valid; otherwise, false.</returns>
        /// <param name="userName">The name of the user to validate.</param>
        /// <param name="password">The password for the specified user.</param>
        /// <param name="isNewUser">A <see cref="T:System.Boolean" /> value indicating whether the password is for a new user.</param>
        /// <param name="exception">The exception of validate user.</param>
        public virtual Boolean ValidatePassword(String userName, String password, Boolean isNewUser, out Exception exception)
        {
            // The event arguments carry isNewUser, so handlers can apply different rules to
            // creation and to change or reset.
            ValidatePasswordEventArgs eventArgs = new ValidatePasswordEventArgs(userName, password, isNewUser);

            // Subscribers to ValidatingPassword decide the outcome. With no subscribers, Cancel
            // stays false and every password passes. This method checks neither the length, the
            // non-alphanumeric count nor the regular expression itself.
            this.OnValidatingPassword(eventArgs);
            if (eventArgs.Cancel == false)
            {
                exception = null;
                return true;
            }

            // FailureInformation may be null even when Cancel is true. Callers treat that case as
            // a validation failure without details.
            exception = eventArgs.FailureInformation;
            return false;
        }

        /// <summary>Compares a raw password and an encoded password.</summary>
        /// <returns>true if the passwords match; otherwise, false.</returns>
        /// <param name="rawPassword">A raw password.</param>
        /// <param name="encodedPassword">An encoded password.</param>
        public virtual Boolean ComparePassword(String rawPassword, String encodedPassword)
        {
            // Matching rules are those of SecurityUtility. Derived classes can override this
            // method to compare in another way.
            return SecurityUtility.ComparePassword(rawPassword, encodedPassword);
        }

        /// <summary>Encodes the password using the mode defined in property PasswordFormat. Plain password just returns input password.</summary>
        /// <returns>An encoded password.</returns>
        /// <param name="password">The password to encode.</param>
        protected virtual String EncodePassword(String password)
        {
            // The format comes from the configured passwordFormat, which defaults to Hashed.
            return SecurityUtility.EncodePassword(password, this.PasswordFormat);
        }

        /// <summary>Decodes the encoded the password using the mode defined in property PasswordFormat.</summary>
        /// <returns>A decoded password.</returns>
        /// <param name="encodedPassword">The encoded password to decode.</param>
        protected virtual String DecodePassword(String encodedPassword)
        {
            // Unlike EncodePassword, no format is passed in. What happens with a hashed value is
            // decided by SecurityUtility.
            return SecurityUtility.DecodePassword(encodedPassword);
        }

        /// <summary>
        /// A missing attribute falls back to the default shown beside it. A present but malformed
        /// value is not replaced by the default.
        /// </summary>
        private void InitializeFields(String name, NameValueCollection config)
        {
            this.applicationName = config["applicationName"] ?? HostingEnvironment.ApplicationVirtualPath;
            // Convert.ToBoolean accepts "true" or "false" in any letter case. Any other text
            // throws FormatException rather than ProviderException.
            this.enablePasswordReset = Convert.ToBoolean(config["enablePasswordReset"] ?? "true", CultureInfo.InvariantCulture);
            this.enablePasswordRetrieval = Convert.ToBoolean(config["enablePasswordRetrieval"] ?? "true", CultureInfo.InvariantCulture);
            this.requiresQuestionAndAnswer = Convert.ToBoolean(config["requiresQuestionAndAnswer"] ?? "false", CultureInfo.InvariantCulture);
            this.requiresUniqueEmail = Convert.ToBoolean(config["requiresUniqueEmail"] ?? "true", CultureInfo.InvariantCulture);
            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // for values outside Int32. No lower or upper bound is enforced, so 0 or negative
            // values are stored as given.
            this.maxInvalidPasswordAttempts = Convert.ToInt32(config["maxInvalidPasswordAttempts"] ?? "5", CultureInfo.InvariantCulture);
            // The value is in minutes. The default is 10 minutes, in which up to 5 invalid
            // attempts are allowed.
            this.passwordAttemptWindow = Convert.ToInt32(config["passwordAttemptWindow"] ?? "10", CultureInfo.InvariantCulture);
            // When the attribute is absent, the enum name "Hashed" is parsed back, which always
            // succeeds.
            this.passwordFormat = this.ConvertToPasswordFormatEnum(config["passwordFormat"] ?? MembershipPasswordFormat.Hashed.ToString());
            this.minRequiredNonAlphanumericCharacters = Convert.ToInt32(config["minRequiredNonalphanumericCharacters"] ?? "1", CultureInfo.InvariantCulture);
            // With the default of 7, ResetPassword still generates 8-character passwords because
            // of its minimum of 8.
            this.minRequiredPasswordLength = Convert.ToInt32(config["minRequiredPasswordLength"] ?? "7", CultureInfo.InvariantCulture);
            // The expression is stored for callers to read and is not applied by this class.
            this.passwordStrengthRegularExpression = config["passwordStrengthRegularExpression"] ?? String.Empty;
            // An empty name is kept here only so that ValidateFields can report it with a specific
            // message.
            this.connectionStringName = config["connectionStringName"] ?? String.Empty;

            String sqlTemplatePath = config["sqlTemplatePath"] ?? String.Empty;
            // Without a template path, no template is loaded and the field stays null.
            if (String.IsNullOrEmpty(sqlTemplatePath) == false)
                this.sqlTemplate = SqlTemplateManager.GetSqlTemplate(sqlTemplatePath, false);

            // This runs last, so the checks see the final parsed values, including the password
            // format.
            this.ValidateFields(name);
        }

        /// <summary>
        /// The checks run in order and the first failure throws, so a blank connection name is
        /// reported before an unknown one.
        /// </summary>
        private void ValidateFields(String name)
        {
            if (String.IsNullOrEmpty(this.connectionStringName))
                throw new ProviderException(Utility.Format(Resources.Provider_ElementAttributeIsBlank, name, "connectionStringName"));

            // The name must match an entry that DataManager has already loaded. Otherwise every
            // later CreateConnection call would fail.
            if (DataManager.ConnectionSettings.ContainsKey(this.connectionStringName) == false)
                throw new ProviderException(Utility.Format(Resources.Provider_ConnectionStringNameNotFound, this.connectionStringName));

            if (this.machineKeySection.DecryptionKey.Contains("AutoGenerate") && this.PasswordFormat == MembershipPasswordFormat.Encrypted)
                throw new ProviderException(Utility.Format(Resources.Provider_MembershipProvider_MachineDecryptionKeyCanotAutoGenerate, name));
        }

        /// <summary>
        /// Parsing ignores letter case, so "hashed" and "Hashed" both work. An unknown name is
        /// reported as a ProviderException naming the passwordFormat attribute.
        /// </summary>
        private MembershipPasswordFormat ConvertToPasswordFormatEnum(String value)
        {
            try
            {
                // Enum.Parse also accepts numeric text, so a value such as "1" parses without
                // error.
                return (MembershipPasswordFormat)Enum.Parse(typeof(MembershipPasswordFormat), value, true);
            }
            catch (ArgumentException)
            {
                throw new ProviderException(Utility.Format(Resources.Provider_ElementAttributeValueIsNotSupported, this.Name, "passwordFormat", value));
            }
        }
    }
}
