/*
 * Stores ASP.NET profile data in a database through the framework's data layer and leaves the
 * actual queries to subclasses. Initialize reads the provider name, application name, connection
 * string name and optional SQL template path from configuration. It must run before any data call,
 * because each call opens its connection from the stored connection name and template. Each public
 * ProfileProvider member checks its arguments, opens a connection, begins a transaction and passes
 * that transaction to a same-named virtual overload that a subclass overrides. The wrapper then
 * commits and returns the overload's result. Every paged search shares one range check in
 * CheckParameter.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;
using System.Web.Hosting;
using System.Web.Profile;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Profile
{
    /// <summary>
    /// 自定义配置文件提供程序
    /// </summary>
    public class CommonDbProfileProvider : ProfileProvider
    {
        #region 成员变量
        /// <summary>
        /// Set by Initialize from configuration, or replaced later through the ApplicationName
        /// setter.
        /// </summary>
        string applicationName;
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化 <see cref="CommonDbProfileProvider"/> 类的新实例
        /// </summary>
        public CommonDbProfileProvider()
            : base()
        {
        }
        #endregion

        #region 公共参数
        /// <summary>
        /// 获取或设置与保存的配置文件关联的应用程序的名称
        /// </summary>
        public override string ApplicationName
        {
            get { return applicationName; }
            // The setter overwrites whatever Initialize chose. Within this class the value is only
            // stored and returned, so any use of it is up to the overloads a subclass writes.
            set { applicationName = value; }
        }

        /// <summary>
        /// 连接字符串名称
        /// </summary>
        string connectionStringName;

        /// <summary>
        /// 获取连接字符串名称
        /// </summary>
        public virtual string ConnectionStringName
        {
            // Filled only by Initialize and read by every wrapper when it opens a connection.
            // Before Initialize runs it is null.
            get { return connectionStringName; }
        }

        /// <summary>
        /// Sql模版
        /// </summary>
        SqlTemplate sqlTemplate;

        /// <summary>
        /// 获取Sql模版
        /// </summary>
        public virtual SqlTemplate SqlTemplate
        {
            // Stays null unless Initialize found a non-empty sqlTemplatePath. A null template is
            // passed to DataManager.CreateConnection as it is.
            get { return sqlTemplate; }
        }
        #endregion

        #region 初始化 Provider
        /// <summary>
        /// 初始化提供程序。
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        public override void Initialize(string name, NameValueCollection config)
        {
            // Both a null and an empty name fall back to the runtime type's name, so a subclass
            // reports its own class name.
            if (string.IsNullOrEmpty(name))
                name = this.GetType().Name;

            // Replacing a null collection lets the lookups below simply find no keys instead of
            // throwing. The missing connection string name is then reported by the check further
            // down.
            if (config == null)
                config = new NameValueCollection();

            // The base class is initialised before any settings are read. Name and config are
            // already normalised at this point, so the base call never sees null.
            base.Initialize(name, config);

            // The ?? operator only replaces a missing key, which yields null. An attribute written
            // as an empty string stays empty and does not fall back to the hosting virtual path.
            applicationName = config["applicationName"] ?? HostingEnvironment.ApplicationVirtualPath;
            // A missing key becomes an empty string here, so the following IsNullOrEmpty test
            // rejects a missing value and an empty value with the same ProviderException.
            connectionStringName = config["connectionStringName"] ?? string.Empty;

            // The template path is optional. A missing or empty value leaves sqlTemplate null.
            string sqlTemplatePath = config["sqlTemplatePath"] ?? string.Empty;

            if (string.IsNullOrEmpty(connectionStringName))
                throw new ProviderException(Utility.Format(Resources.Provider_ElementAttributeIsBlank, name, "connectionStringName"));

            // The template is loaded before the connection name is checked against the data
            // settings. A bad template path therefore fails here, whatever GetSqlTemplate does,
            // before the connection-name error can appear.
            if (!string.IsNullOrEmpty(sqlTemplatePath))
                sqlTemplate = SqlTemplateManager.GetSqlTemplate(sqlTemplatePath, false);

            // The name must be a key in DataManager.ConnectionSettings. A name that is present in
            // configuration but not registered there fails here at start-up instead of on the
            // first profile call.
            if (!DataManager.ConnectionSettings.ContainsKey(connectionStringName))
                throw new ProviderException(Utility.Format(Resources.Provider_ConnectionStringNameNotFound, connectionStringName));
        }
        #endregion

        #region 获取、设置配置文件属性值
        /// <summary>
        /// 从数据源中检索指定提供程序的配置文件属性值。
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            // Null arguments are rejected before any connection is opened, so invalid calls cost
            // no database work.
            if (context == null)
                throw new ArgumentNullException("context");

            if (collection == null)
                throw new ArgumentNullException("collection");

            // The using blocks dispose the transaction first and then the connection. Every
            // wrapper in this class uses this same pair, so each public call runs in exactly one
            // connection and one transaction of its own.
            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The overload does the reading inside the transaction. It throws
                    // ProviderException unless a subclass overrides it.
                    SettingsPropertyValueCollection result = GetPropertyValues(transaction, context, collection);

                    // The commit runs before the return. If the commit throws, the result is
                    // discarded and the exception reaches the caller.
                    transaction.Commit();
                    return result;
                }
                finally
                {
                    // The finally block runs on success and on failure. Rollback is attempted only
                    // while the transaction reports IsAvailable, and that is the path that handles
                    // an exception from the overload or from Commit.
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }

        /// <summary>
        /// 将参数中提供的一组属性值存储到提供程序的配置文件中的指定位置。
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // The same null guards as the read path. A null collection is refused here, not passed
            // to the overload.
            if (context == null)
                throw new ArgumentNullException("context");

            if (collection == null)
                throw new ArgumentNullException("collection");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The overload writes the values. Commit follows only if the overload returns
                    // normally, so a thrown exception skips it and goes to the finally block.
                    SetPropertyValues(transaction, context, collection);
                    transaction.Commit();
                }
                finally
                {
                    // Same rollback rule as in GetPropertyValues.
                    if (transaction.IsAvailable)
                        transaction.Rollback();
                }
            }
        }        
        #endregion

        #region 搜索非活动用户个人资料信息
        /// <summary>
        /// 根据不活动日期返回自活动以来个人资料尚未更新的用户数。
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="userInactiveSinceDate"></param>
        /// <returns></returns>
        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            // Enum.IsDefined rejects values cast from integers outside the enum, such as
            // (ProfileAuthenticationOption)99. The message includes the parameter name, the value
            // and the enum's full type name. The date is not checked here at all.
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The count comes entirely from the overridden overload. This wrapper adds
                    // only the transaction and the commit.
                    int result = GetNumberOfInactiveProfiles(transaction, authenticationOption, userInactiveSinceDate);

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
        #endregion

        #region 搜索个人资料信息
        /// <summary>
        /// 插叙所有个人资料信息
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="usernameToMatch"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalRecords"></param>
        /// <returns></returns>
        public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            // A null pattern gives ArgumentNullException. The next check then only sees non-null
            // strings, so it reports the empty string separately with ArgumentException.
            if (usernameToMatch == null)
                throw new ArgumentNullException("usernameToMatch");

            // Only "" is refused. A pattern of spaces passes and reaches the overload unchanged.
            if (string.IsNullOrEmpty(usernameToMatch))
                throw new ArgumentException(Resources.Argument_IsEmpty, "usernameToMatch");

            // Paging is checked before a connection is opened, so out-of-range paging never
            // reaches the database.
            CheckParameter(pageIndex, pageSize);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // totalRecords is assigned by the overload. If the overload throws, the out
                    // value never reaches the caller.
                    ProfileInfoCollection result = FindProfilesByUserName(transaction, authenticationOption, usernameToMatch, pageIndex, pageSize, out totalRecords);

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

        /// <summary>
        /// 搜索用户名匹配特定模式的非活动用户个人资料信息。
        /// </summary>
        /// <param name="authenticationOption">搜索中包括的配置文件的类型。 请注意，只返回匿名用户、只返回已验证用户或者与此标志匹配的所有用户帐户的非活动配置文件。</param>
        /// <param name="usernameToMatch">用户帐户的名称以检索用户帐户的个人资料。</param>
        /// <param name="userInactiveSinceDate">对至此日期为止仍未被该帐户的所有者访问过的所有用户帐户的配置文件进行搜索。 该参数用于完成搜索，以检查不活动的用户帐户，以便提供应用程序可以执行删除操作</param>
        /// <param name="pageIndex">索引（从零开始）页从中开始返回配置文件的结果。</param>
        /// <param name="pageSize">在此索引页面中返回的结果数。</param>
        /// <param name="totalRecords">指示性参数，指示匹配的配置文件总数。</param>
        /// <returns>用户帐户的 System.Web.Profile.ProfileInfoCollection 集合和与 System.Web.Security.MembershipUser 用户名匹配的配置文件名。</returns>
        public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            // The validation order is enum, then null, then empty, then paging. With several bad
            // arguments, the first failing check decides which exception the caller sees.
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            if (usernameToMatch == null)
                throw new ArgumentNullException("usernameToMatch");

            if (string.IsNullOrEmpty(usernameToMatch))
                throw new ArgumentException(Resources.Argument_IsEmpty, "usernameToMatch");

            // The inactivity date is passed on unchecked. Only the page numbers are range-checked.
            CheckParameter(pageIndex, pageSize);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The overload receives every argument already validated. An override can
                    // therefore rely on a defined enum value, a non-empty pattern and paging that
                    // fits in int.
                    ProfileInfoCollection result = FindInactiveProfilesByUserName(transaction, authenticationOption, usernameToMatch, userInactiveSinceDate, pageIndex, pageSize, out totalRecords);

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

        /// <summary>
        /// 搜索非活动用户个人资料信息
        /// </summary>
        /// <param name="authenticationOption">搜索中包括的配置文件的类型。 请注意，只返回匿名用户、只返回已验证用户或者与此标志匹配的所有用户帐户的非活动配置文件。</param>
        /// <param name="userInactiveSinceDate">对至此日期为止仍未被该帐户的所有者访问过的所有用户帐户的配置文件进行搜索。 该参数用于完成搜索，以检查不活动的用户帐户，以便提供应用程序可以执行删除操作</param>
        /// <param name="pageIndex">索引（从零开始）页从中开始返回配置文件的结果。</param>
        /// <param name="pageSize">在此索引页面中返回的结果数。</param>
        /// <param name="totalRecords">指示性参数，指示匹配的配置文件总数。</param>
        /// <returns>用户帐户的 System.Web.Profile.ProfileInfoCollection 集合。</returns>
        public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            // This path checks no user name because none is taken. Only the enum and the paging
            // are validated.
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            CheckParameter(pageIndex, pageSize);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // Same wrapper pattern. The result and totalRecords come from the overridden
                    // overload.
                    ProfileInfoCollection result = GetAllInactiveProfiles(transaction, authenticationOption, userInactiveSinceDate, pageIndex, pageSize, out totalRecords);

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

        /// <summary>
        /// 搜索所有个人资料信息
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalRecords"></param>
        /// <returns></returns>
        public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
        {
            // Same enum guard as the other searches.
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            // Shared paging check. For example, pageIndex 0 with pageSize 10 passes.
            CheckParameter(pageIndex, pageSize);

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The listing comes entirely from the overload, read inside this call's own
                    // transaction.
                    ProfileInfoCollection result = GetAllProfiles(transaction, authenticationOption, pageIndex, pageSize, out totalRecords);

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
        #endregion

        #region 删除配置文件信息
        /// <summary>
        /// 删除数据源中与指定配置文件数组中指定用户名匹配的配置文件信息。
        /// </summary>
        /// <param name="profiles"></param>
        /// <returns></returns>
        public override int DeleteProfiles(ProfileInfoCollection profiles)
        {
            // The collection form and the string-array form of DeleteProfiles each have their own
            // guards and their own transaction. Neither form calls the other.
            if (profiles == null)
                throw new ArgumentNullException("profiles");

            // An empty collection is refused with ArgumentException, so a delete of nothing never
            // opens a connection.
            if (profiles.Count == 0)
                throw new ArgumentException(Resources.Argument_EmptyCollection, "profiles");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The number returned is whatever the overload reports as deleted. This
                    // wrapper does not compare it with profiles.Count.
                    int result = DeleteProfiles(transaction, profiles);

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

        /// <summary>
        /// 删除一个或多个个人资料信息
        /// </summary>
        /// <param name="usernames">要删除的个人资料的用户名。 </param>
        /// <returns>成功删除的配置文件的数目。</returns>
        public override int DeleteProfiles(string[] usernames)
        {
            if (usernames == null)
                throw new ArgumentNullException("usernames");

            // A zero-length array is refused like an empty collection. Null entries inside the
            // array are not checked here and go to the overload as they are.
            if (usernames.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyArray, "usernames");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // Deleting several names happens in one transaction, so the commit covers the
                    // whole array at once.
                    int result = DeleteProfiles(transaction, usernames);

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

        /// <summary>
        /// 删除指定时间以来都未更新个人资料信息
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="userInactiveSinceDate"></param>
        /// <returns></returns>
        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            // Only the enum is validated. Any DateTime, including DateTime.MinValue or
            // DateTime.MaxValue, goes to the overload as it is.
            if (!Enum.IsDefined(typeof(ProfileAuthenticationOption), authenticationOption))
                throw new ArgumentException(Utility.Format(Resources.Argument_InvalidEnum, "authenticationOption", authenticationOption, typeof(ProfileAuthenticationOption).FullName), "authenticationOption");

            using (ICommonDbConnection connection = DataManager.CreateConnection(this.ConnectionStringName, this.SqlTemplate))
            using (ICommonDbTransaction transaction = connection.BeginTransaction())
            {
                try
                {
                    // The deletion and the count it returns both come from the overridden
                    // overload. The commit then makes the deletion final.
                    int result = DeleteInactiveProfiles(transaction, authenticationOption, userInactiveSinceDate);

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
        #endregion

        #region 扩展功能
        /// <summary>
        /// 删除数据源中与指定配置文件数组中指定用户名匹配的配置文件信息。
        /// </summary>
        /// <param name="profiles"></param>
        /// <returns></returns>
        public virtual int DeleteProfiles(ICommonDbTransaction transaction, ProfileInfoCollection profiles)
        {
            // Each virtual overload in this group is a hook that a subclass overrides to run the
            // real queries on the given transaction. The base version throws ProviderException
            // naming the runtime type's full name and the current method's name.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 检索数据源中指定的应用程序的非活动用户集合。
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="userInactiveSinceDate"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalRecords"></param>
        /// <returns></returns>
        public virtual ProfileInfoCollection GetAllInactiveProfiles(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            // MethodBase.GetCurrentMethod().Name returns only the bare method name. The message
            // therefore does not say which overload was reached, which matters for the two
            // DeleteProfiles overloads.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 从数据源中检索指定提供程序的配置文件属性值。
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        public virtual SettingsPropertyValueCollection GetPropertyValues(ICommonDbTransaction transaction, SettingsContext context, SettingsPropertyCollection collection)
        {
            // Called by the public GetPropertyValues with a context and collection that are
            // already non-null. An override must not commit or dispose the transaction, because
            // the caller commits it and the using block disposes it.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 将参数中提供的一组属性值存储到提供程序的配置文件中的指定位置。
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        public virtual void SetPropertyValues(ICommonDbTransaction transaction, SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // An override writes through the given transaction. The public wrapper commits only
            // after this returns, so throwing here leads to the wrapper's rollback path.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 根据不活动日期返回自活动以来个人资料尚未更新的用户数。
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="userInactiveSinceDate"></param>
        /// <returns></returns>
        public virtual int GetNumberOfInactiveProfiles(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            // Reached only after the public method has checked that authenticationOption is
            // defined.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 2.2 搜索一个或多个个人资料信息
        /// </summary>
        /// <param name="authenticationOption">要查询的配置文件类型。</param>
        /// <param name="usernameToMatch">要搜索的用户名模式。</param>
        /// <param name="pageIndex">索引（从零开始）页从中开始返回配置文件的结果。</param>
        /// <param name="pageSize">在此索引页面中返回的结果数。</param>
        /// <param name="totalRecords">指示性参数，指示匹配的配置文件总数。</param>
        /// <returns>匹配配置文件的 ProfileInfoCollection 集合。</returns>
        public virtual ProfileInfoCollection FindProfilesByUserName(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            // An override receives a non-empty usernameToMatch, a non-negative pageIndex and a
            // pageSize of at least 1. It must assign totalRecords before returning.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }
        /// <summary>
        /// 搜索用户名匹配特定模式的非活动用户个人资料信息。
        /// </summary>
        /// <param name="authenticationOption">搜索中包括的配置文件的类型。 请注意，只返回匿名用户、只返回已验证用户或者与此标志匹配的所有用户帐户的非活动配置文件。</param>
        /// <param name="usernameToMatch">用户帐户的名称以检索用户帐户的个人资料。</param>
        /// <param name="userInactiveSinceDate">对至此日期为止仍未被该帐户的所有者访问过的所有用户帐户的配置文件进行搜索。 该参数用于完成搜索，以检查不活动的用户帐户，以便提供应用程序可以执行删除操作</param>
        /// <param name="pageIndex">索引（从零开始）页从中开始返回配置文件的结果。</param>
        /// <param name="pageSize">在此索引页面中返回的结果数。</param>
        /// <param name="totalRecords">指示性参数，指示匹配的配置文件总数。</param>
        /// <returns>用户帐户的 System.Web.Profile.ProfileInfoCollection 集合和与 System.Web.Security.MembershipUser 用户名匹配的配置文件名。</returns>
        public virtual ProfileInfoCollection FindInactiveProfilesByUserName(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords)
        {
            // Gets the same guarantees as FindProfilesByUserName, plus the inactivity date, which
            // is not validated.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 检索数据源中指定的应用程序的配置文件集合，用于所有配置文件。
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="totalRecords"></param>
        /// <returns></returns>
        public virtual ProfileInfoCollection GetAllProfiles(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
        {
            // The paging passed in is known to address record indexes that fit in an int. An
            // override can compute pageIndex * pageSize without int overflow.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 删除一个或多个个人资料信息
        /// </summary>
        /// <param name="usernames">要删除的个人资料的用户名。 </param>
        /// <returns>成功删除的配置文件的数目。</returns>
        public virtual int DeleteProfiles(ICommonDbTransaction transaction, string[] usernames)
        {
            // The array is non-null and non-empty when this is reached through the public
            // DeleteProfiles.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 删除指定时间以来都未更新个人资料信息
        /// </summary>
        /// <param name="authenticationOption"></param>
        /// <param name="userInactiveSinceDate"></param>
        /// <returns></returns>
        public virtual int DeleteInactiveProfiles(ICommonDbTransaction transaction, ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate)
        {
            // This method deletes and also counts. Its return value goes straight back to the
            // caller of the public DeleteInactiveProfiles.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, this.GetType().FullName, MethodBase.GetCurrentMethod().Name));
        }
        #endregion

        #region 帮助方法
        /// <summary>
        /// 检查查询参数
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        private static void CheckParameter(int pageIndex, int pageSize)
        {
            // Page indexes start at zero, so -1 is the first value refused.
            if (pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, Resources.ArgumentOutOfRangeException_CommonDbProfileProvider_InvalidPageIndex);

            // A page must hold at least one record, so 0 and any negative size are refused.
            if (pageSize < 1)
                throw new ArgumentOutOfRangeException("pageSize", pageSize, Resources.ArgumentOutOfRangeException_CommonDbProfileProvider_InvalidPageSize);

            // The cast to long keeps the multiplication from overflowing while the last record
            // index of the page, pageIndex * pageSize + pageSize - 1, is tested against
            // int.MaxValue. For example, pageIndex 2 and pageSize 10 give 29 and pass. pageIndex
            // 1,000,000 and pageSize 5,000 give 5,000,004,999 and throw.
            if ((long)pageIndex * pageSize + pageSize - 1 > int.MaxValue)
                throw new ArgumentOutOfRangeException("pageIndex", pageIndex, Resources.ArgumentOutOfRangeException_CommonDbProfileProvider_InvalidPageIndexPageSize);

        }
        #endregion
    }
}
