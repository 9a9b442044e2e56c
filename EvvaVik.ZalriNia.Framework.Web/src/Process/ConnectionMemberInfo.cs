/*
 * Describes a member marked with ConnectionMemberAttribute, whose type must be an
 * ICommonDbConnection, and fills that member on a target object. Connections are shared through a
 * dictionary keyed by connection name, so members naming the same connection receive the same
 * instance, and only the first one creates it, optionally opens it and registers it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Process
{
    /// <summary>
    /// 表示连接成员信息。
    /// </summary>
    /// <remarks>
    /// 该成员：只读；可能是静态的，也可能是实例的，无状态的；间接类型创建时只做类型检查，不初始化目标。
    /// </remarks>
    internal class ConnectionMemberInfo : AttributeMemberInfo<ConnectionMemberAttribute>
    {
        #region 构造方法
        /// <summary>
        /// 初始化<see cref="ConnectionMemberInfo"/>类的一个新实例。
        /// </summary>
        /// <param name="memberInfo">包含连接成员的元数据。</param>
        internal ConnectionMemberInfo(MemberInfo memberInfo)
            : base(memberInfo)
        {
            // Checked once at construction, so a wrongly typed member fails here rather than when
            // a target is filled.
            if (!typeof(ICommonDbConnection).IsAssignableFrom(this.MemberValueAccessor.Type))
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_ConnectionMemberInfo_InvalidMemberType,
                    memberInfo.DeclaringType.FullName, memberInfo.Name), "memberInfo");
            }
        }
        #endregion

        #region 方法
        internal void InitializeTarget(object obj, IDictionary<string, ICommonDbConnection> connections)
        {
            string name = this.MemberAttribute.ConnectionName;
            // A null or empty name leaves the member unset.
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            ICommonDbConnection connection;
            if (!connections.TryGetValue(name, out connection))
            {
                connection = WebManager.GetConnection(name, obj);
                try
                {
                    if (this.MemberAttribute.IsOpen)
                    {
                        connection.Open();
                    }
                    MemberValueAccessor.SetValue(obj, connection);
                    connections.Add(name, connection);
                    // Setting the local to null once the dictionary holds the connection stops the
                    // finally from disposing it; if Open, SetValue or Add throws, the new
                    // connection is disposed instead.
                    connection = null;
                }
                finally
                {
                    if (connection != null)
                    {
                        connection.Dispose();
                    }
                }
            }
            else
            {
                this.MemberValueAccessor.SetValue(obj, connection);
            }
        }
        #endregion
    }
}
