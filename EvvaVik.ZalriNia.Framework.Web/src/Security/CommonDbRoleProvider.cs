/*
 * Adapts the ASP.NET RoleProvider contract to a database reached through DataManager. Initialize
 * must run first: it reads applicationName, connectionStringName and an optional sqlTemplatePath
 * from configuration, and every operation opens its connection with ConnectionStringName and
 * SqlTemplate. Each public override checks its arguments for null, opens a connection, begins a
 * transaction and calls the virtual overload of the same name that takes that transaction. It then
 * commits, and a finally block rolls back whenever the transaction still reports itself available.
 * The transaction overloads here only throw ProviderException, so a subclass provides the real
 * data work by overriding them.
 */
namespace EvvaVik.ZalriNia.Framework.Web.Security
{
    #region Using Directives

    using System;
    using System.Collections.Specialized;
    using System.Web.Hosting;
    using System.Configuration.Provider;
    using EvvaVik.ZalriNia.Framework.Collection;
    using EvvaVik.ZalriNia.Framework.Data;
    using EvvaVik.ZalriNia.Framework.Web.Properties;
    using System.Web.Security;
    using System.Reflection;

    #endregion

    /// <summary>
    /// 屏蔽底层驱动的通用数据库角色提供程序。
    /// </summary>
    public class CommonDbRoleProvider : RoleProvider
    {
        #region Private Fields

        /// <summary>
        /// Set by Initialize, from the applicationName setting or the application's virtual path,
        /// or set through the ApplicationName setter. It stays null until one of those runs.
        /// </summary>
        private String applicationName;
        /// <summary>
        /// Null until Initialize runs. After that it is a non-empty name that has been checked
        /// against DataManager.ConnectionSettings.
        /// </summary>
        private String connectionStringName;
        /// <summary>
        /// Stays null when no sqlTemplatePath is configured. In that case every operation passes
        /// null as the template to DataManager.CreateConnection.
        /// </summary>
        private SqlTemplate sqlTemplate;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbRoleProvider"/> class.
        /// </summary>
        public CommonDbRoleProvider()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// 应用程序的名称，用于将应用程序的角色信息和其他应用程序的角色信息分开。
        /// </summary>
        /// <value>应用程序名。默认使用<see cref="HostingEnvironment.ApplicationVirtualPath"/>的值。</value>
        public override String ApplicationName
        {
            get
            {
                return applicationName;
            }
            // Stores any value, including null, without the checks Initialize applies to the other
            // settings.
            set
            {
                applicationName = value;
            }
        }

        /// <summary>
        /// 连接字符串在配置文件中定义的名称。
        /// </summary>
        /// <value>连接字符串名。如果配置文件中未指定，取值为空字符串。</value>
        public virtual String ConnectionStringName
        {
            // Virtual, and every operation reads this property rather than the field. An override
            // therefore changes the connection that all operations open.
            get
            {
                return connectionStringName;
            }
        }

        /// <summary>
        /// 当前提供程序使用的 SQL 模版。
        /// </summary>
        public virtual SqlTemplate SqlTemplate
        {
            // Also read by every operation through the property, so an override supplies the
            // template used for every connection.
            get
            {
                return sqlTemplate;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 初始化由 ASP.NET 角色框架加载的提供程序。
        /// </summary>
        /// <param name="name">用于引用提供程序的友好名称。</param>
        /// <param name="config">配置中的提供程序特定属性。</param>
        /// <exception cref="ProviderException">
        /// 如果 <em>connectionStringName</em> 特性不存在，或其值为空。或者如果指定的连接字符串名未在连接设置中定义。
        /// </exception>
        public override void Initialize(String name, NameValueCollection config)
        {
            // A missing name falls back to the runtime type name, which for a subclass is the
            // subclass's own name, before ProviderBase sees it.
            if (String.IsNullOrEmpty(name))
            {
                name = GetType().Name;
            }
            // An empty collection lets the lookups below return null instead of failing. A missing
            // configuration therefore ends at the connectionStringName check with a
            // ProviderException.
            if (config == null)
            {
                config = new NameValueCollection();
            }
            // ProviderBase.Initialize throws if this instance was already initialized, so the
            // settings below are read once per provider.
            base.Initialize(name, config);
            applicationName = config["applicationName"] ?? HostingEnvironment.ApplicationVirtualPath;
            // A missing attribute becomes empty, so the single IsNullOrEmpty test below covers
            // both an absent and a blank attribute.
            connectionStringName = config["connectionStringName"] ?? String.Empty;
            String sqlTemplatePath = config["sqlTemplatePath"] ?? String.Empty;
            // 验证选项参数
            if (String.IsNullOrEmpty(connectionStringName))
            {
                throw new ProviderException(Utility.Format(Resources.Provider_ElementAttributeIsBlank, name, "connectionStringName"));
            }
            // The template is loaded only when a path is given, and the result is kept for every
            // later connection.
            if (!String.IsNullOrEmpty(sqlTemplatePath))
            {
                sqlTemplate = SqlTemplateManager.GetSqlTemplate(sqlTemplatePath, false);
            }
            // The name must be a key in DataManager.ConnectionSettings. This test runs after the
            // template load, so a configured template is loaded even when the connection name
            // turns out to be unknown.
            if (!DataManager.ConnectionSettings.ContainsKey(connectionStringName))
            {
                throw new ProviderException(Utility.Format(Resources.Provider_ConnectionStringNameNotFound, connectionStringName));
            }
        }

        /// <summary>
        /// 将新角色添加到数据源中。
        /// </summary>
        /// <param name="roleName">要创建的新角色的名称。</param>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="roleName"/> 引用空指针。
        /// </exception>
        public override void CreateRole(String roleName)
        {
            // Only null is rejected here. Empty names and duplicate roles are left to the
            // transaction overload.
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            // Each call gets its own connection and transaction, and the using blocks dispose both
            // whether the body returns or throws.
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Commit is reached only when the overload returns without throwing.
                        CreateRole(transaction, roleName);
                        transaction.Commit();
                    }
                    finally
                    {
                        // Rollback runs exactly when the transaction still reports IsAvailable.
                        // When the overload throws, that rolls back its work, and the exception
                        // then continues to the caller.
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从数据源中删除指定角色以及与该角色相关的角色/用户和角色/权限映射条目。
        /// </summary>
        /// <param name="roleName">要删除的角色名称。</param>
        /// <param name="throwOnPopulatedRole"><b>true</b> 表示如果该角色包含用户名则抛出异常；否则为 <b>false</b>。</param>
        /// <returns>如果成功删除该角色则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="roleName"/> 引用空指针。
        /// </exception>
        public override Boolean DeleteRole(String roleName, Boolean throwOnPopulatedRole)
        {
            // throwOnPopulatedRole is passed through unchanged. Whether a role that still has
            // users causes an exception is decided by the override.
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The overload's result is held here and returned only after Commit
                        // succeeds. If Commit throws, the caller gets the exception, not the
                        // result.
                        var result = DeleteRole(transaction, roleName, throwOnPopulatedRole);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 指示指定的角色名称是否存在于数据源中。
        /// </summary>
        /// <param name="roleName">要搜索的角色的名称。</param>
        /// <returns>如果数据源中存在该角色名称则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="roleName"/> 引用空指针。
        /// </exception>
        public override Boolean RoleExists(String roleName)
        {
            // Although this is only a lookup, it still runs inside a transaction and commits it,
            // like the write operations.
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var result = RoleExists(transaction, roleName);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取数据源中的所有角色名列表。
        /// </summary>
        /// <returns>数据源中的所有角色名列表。</returns>
        public override String[] GetAllRoles()
        {
            // No arguments to check, so it goes straight to the connection. The overload's array
            // is returned as is, null included.
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var result = GetAllRoles(transaction);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 向指定数据源中多个角色添加一个或多个用户。
        /// </summary>
        /// <param name="usernames">要将指定角色添加至其中的用户的名称数组。</param>
        /// <param name="roleNames">将指定用户添加至其中的角色的名称数组。</param>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="roleNames"/> 或 <paramref name="usernames"/> 引用空指针。
        /// </exception>
        public override void AddUsersToRoles(String[] usernames, String[] roleNames)
        {
            // roleNames is checked before usernames, so when both are null the exception names
            // roleNames. Empty arrays are not rejected and reach the overload.
            if (roleNames == null)
            {
                throw new ArgumentNullException("roleNames");
            }
            if (usernames == null)
            {
                throw new ArgumentNullException("usernames");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // All user and role pairs go through one overload call in one transaction.
                        // If the overload uses this transaction, a failure partway through rolls
                        // back the pairs already written.
                        AddUsersToRoles(transaction, usernames, roleNames);
                        transaction.Commit();
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从数据源中多个角色删除一个或多个用户。
        /// </summary>
        /// <param name="usernames">要将指定角色删除的用户名数组。</param>
        /// <param name="roleNames">要将指定用户删除的角色名称的数组。</param>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="usernames"/> 或 <paramref name="roleNames"/> 引用空指针。
        /// </exception>
        public override void RemoveUsersFromRoles(String[] usernames, String[] roleNames)
        {
            // Same checking order as AddUsersToRoles: roleNames first, then usernames.
            if (roleNames == null)
            {
                throw new ArgumentNullException("roleNames");
            }
            if (usernames == null)
            {
                throw new ArgumentNullException("usernames");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // As with adding, the removal of every pair commits or rolls back
                        // together.
                        RemoveUsersFromRoles(transaction, usernames, roleNames);
                        transaction.Commit();
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 用于获取一个值，该值指示指定的 <paramref name="username"/> 是否与指定的 <paramref name="roleName"/> 相关联。
        /// </summary>
        /// <param name="username">要搜索的用户名。</param>
        /// <param name="roleName">要匹配的角色的名称。</param>
        /// <returns>如果指定的用户名属于指定的角色，则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="username"/> 或 <paramref name="roleName"/> 引用空指针。
        /// </exception>
        public override Boolean IsUserInRole(String username, String roleName)
        {
            // username is checked before roleName, the reverse of the order used by the methods
            // that take arrays of users and roles.
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The membership answer from the overload becomes visible to the caller
                        // only after this read transaction commits.
                        var result = IsUserInRole(transaction, username, roleName);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取所有与指定用户相关的角色名。
        /// </summary>
        /// <param name="username">要获取角色列表的用户的名称。</param>
        /// <returns>角色列表。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="username"/> 引用空指针。
        /// </exception>
        public override String[] GetRolesForUser(String username)
        {
            // Only null is rejected. What an unknown user returns, an empty array or something
            // else, is up to the override.
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // The returned role array comes straight from the overload and is not
                        // copied or filtered here.
                        var result = GetRolesForUser(transaction, username);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取数据源中属于指定角色的用户的列表。
        /// </summary>
        /// <param name="roleName">要查找的角色的名称。</param>
        /// <returns>数据源中属于指定角色的用户的列表。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果 <paramref name="roleName"/> 引用空指针。
        /// </exception>
        public override String[] GetUsersInRole(String roleName)
        {
            // A null roleName stops here, before any connection is opened.
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Whether a missing role returns an empty list or throws is decided by the
                        // override.
                        var result = GetUsersInRole(transaction, roleName);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 从数据源中获取属于某个角色的所有用户名，其中这些数据源中的用户名与所提供的用户名匹配。
        /// </summary>
        /// <param name="roleName">角色的名称。</param>
        /// <param name="usernameToMatch">要搜索的用户名。</param>
        /// <returns><paramref name="roleName"/> 中包含要搜索的用户名的用户列表。</returns>
        /// <exception cref="ArgumentNullException">
        /// 如果<paramref name="roleName"/> 或 <paramref name="usernameToMatch"/> 引用空指针。
        /// </exception>
        public override String[] FindUsersInRole(String roleName, String usernameToMatch)
        {
            // Both arguments must be non-null. How usernameToMatch is compared with stored names
            // is decided by the override.
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName");
            }
            if (usernameToMatch == null)
            {
                throw new ArgumentNullException("usernameToMatch");
            }
            using (ICommonDbConnection connection = DataManager.CreateConnection(ConnectionStringName, SqlTemplate))
            {
                using (ICommonDbTransaction transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Like every read here, the search runs inside a transaction that is
                        // committed before the result is returned.
                        var result = FindUsersInRole(transaction, roleName, usernameToMatch);
                        transaction.Commit();
                        return result;
                    }
                    finally
                    {
                        if (transaction.IsAvailable)
                        {
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        #endregion

        #region Public Methods (Override support)

        /// <summary>
        /// 获取数据源中的所有角色名列表。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <returns>数据源中的所有角色名列表。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual String[] GetAllRoles(ICommonDbTransaction transaction)
        {
            // GetType() gives the runtime type, so the message names the subclass that did not
            // override this method, together with the method name from GetCurrentMethod.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 将新角色添加到数据源中。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="roleName">要创建的新角色的名称。</param>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual void CreateRole(ICommonDbTransaction transaction, String roleName)
        {
            // Thrown inside the public CreateRole's try block, so its transaction is rolled back
            // before the exception reaches the caller.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 从数据源中删除指定角色以及与该角色相关的角色/用户和角色/权限映射条目。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="roleName">要删除的角色名称。</param>
        /// <param name="throwOnPopulatedRole"><b>true</b> 表示如果该角色包含用户名则抛出异常；否则为 <b>false</b>。</param>
        /// <returns>如果成功删除该角色则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual Boolean DeleteRole(ICommonDbTransaction transaction, String roleName, Boolean throwOnPopulatedRole)
        {
            // A subclass must return true or false itself. throwOnPopulatedRole has no effect
            // until such an override exists.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指示指定的角色名称是否存在于数据源中。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="roleName">要搜索的角色的名称。</param>
        /// <returns>如果数据源中存在该角色名称则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual Boolean RoleExists(ICommonDbTransaction transaction, String roleName)
        {
            // Without an override, RoleExists never answers false; it always throws this
            // ProviderException.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 向指定数据源中多个角色添加一个或多个用户。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="usernames">要将指定角色添加至其中的用户名的数组。</param>
        /// <param name="roleNames">将指定用户添加至其中的角色的名称数组。</param>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual void AddUsersToRoles(ICommonDbTransaction transaction, String[] usernames, String[] roleNames)
        {
            // An override receives both arrays after the null checks but unfiltered, so empty
            // arrays and duplicate names arrive here as given.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 从数据源中多个角色删除一个或多个用户。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="usernames">要将指定角色删除的用户名的数组。</param>
        /// <param name="roleNames">要将指定用户删除的角色名称的数组。</param>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual void RemoveUsersFromRoles(ICommonDbTransaction transaction, String[] usernames, String[] roleNames)
        {
            // An override receives the same unfiltered arrays as AddUsersToRoles and should use
            // the given transaction so that the removals commit or roll back with the call.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 用于获取一个值，该值指示指定的 <paramref name="username"/> 是否与指定的 <paramref name="roleName"/> 相关联。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="username">要搜索的用户名。</param>
        /// <param name="roleName">要匹配的角色的名称。</param>
        /// <returns>如果指定的用户名属于指定的角色，则为 <b>true</b>；否则为 <b>false</b>。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual Boolean IsUserInRole(ICommonDbTransaction transaction, String username, String roleName)
        {
            // The public IsUserInRole has already rejected null arguments before this is reached.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 获取所有与指定用户相关的角色名。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="username">要获取角色列表的用户的名称。</param>
        /// <returns>角色列表。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual String[] GetRolesForUser(ICommonDbTransaction transaction, String username)
        {
            // Reached only with a non-null username, which the public GetRolesForUser has checked.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 获取数据源中属于指定角色的用户的列表。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="roleName">要查找的角色的名称。</param>
        /// <returns>数据源中属于指定角色的用户的列表。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual String[] GetUsersInRole(ICommonDbTransaction transaction, String roleName)
        {
            // Reached only with a non-null roleName, which the public GetUsersInRole has checked.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 从数据源中获取属于某个角色的所有用户名，其中这些数据源中的用户名与所提供的用户名匹配。
        /// </summary>
        /// <param name="transaction">事务。</param>
        /// <param name="roleName">角色的名称。</param>
        /// <param name="usernameToMatch">要搜索的用户名。</param>
        /// <returns><paramref name="roleName"/> 中包含要搜索的用户名的用户列表。</returns>
        /// <exception cref="ProviderException">
        /// 如果当前方法未实现。
        /// </exception>
        public virtual String[] FindUsersInRole(ICommonDbTransaction transaction, String roleName, String usernameToMatch)
        {
            // Reached only after both roleName and usernameToMatch have passed the null checks in
            // the public FindUsersInRole.
            throw new ProviderException(Utility.Format(Resources.Provider_FunctionNotYetImplemented, GetType().FullName, MethodInfo.GetCurrentMethod().Name));
        }
        #endregion
    }
}
