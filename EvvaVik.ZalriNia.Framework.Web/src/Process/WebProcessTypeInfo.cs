/*
 * Caches, for one handler type, the reflected members that a web process object is filled from,
 * and uses them to build and set up instances. The constructor scans the type once for role
 * attributes and for fields and properties marked as parameter, connection or view-state members,
 * searching up to findTopType. When findTopType is the master page, role attributes and connection
 * members are skipped and stay null. Create makes an instance and runs InitializeTarget, which
 * assigns connections from configuration before it checks roles and fills parameters from the
 * request. SaveViewStateMember and LoadViewStateMember exchange a list whose positions follow the
 * view-state member order, so both sides must use info built for the same type.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;

using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Data;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using EvvaVik.ZalriNia.Framework.Web.UI;

using MasterPage = EvvaVik.ZalriNia.Framework.Web.UI.MasterPage;

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.Process
{
    class WebProcessTypeInfo
    {
        /// <summary>
        /// One validator shared by all types, keyed on ParameterMemberAttribute; it runs only after
        /// the request parameters have been assigned.
        /// </summary>
        private static readonly EvvaVik.ZalriNia.Framework.Validator.ValidatableObjectValidator Validator = new EvvaVik.ZalriNia.Framework.Validator.ValidatableObjectValidator(typeof(ParameterMemberAttribute));
        private readonly Type type;
        /// <summary>
        /// Holds only role attributes with a non-empty RoleName, inherited ones included; it stays
        /// null for master pages, and InitializeByRequest then skips the role check.
        /// </summary>
        private readonly RoleAttribute[] roleAttributes;
        private readonly IList<ParameterMemberInfo> parameterMemberInfos;
        /// <summary>
        /// Null for master pages, which makes InitializeByConfiguration do nothing for them.
        /// </summary>
        private readonly IList<ConnectionMemberInfo> connectionMemberInfos;
        private readonly IList<ViewStateMemberInfo> viewStateMemberInfos;

        internal WebProcessTypeInfo(Type type, Type findTopType)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            this.type = type;
            // Master pages get parameter and view-state members only: no role gate and no
            // connections.
            bool isMasterPage = findTopType == typeof(MasterPage);
            if (!isMasterPage)
                roleAttributes = Array.FindAll(EvvaVik.ZalriNia.Framework.Collection.CollectionUtility.CastAll<Attribute, RoleAttribute>(Attribute.GetCustomAttributes(type, typeof(RoleAttribute), true)), (RoleAttribute roleAttribute) => { return !string.IsNullOrEmpty(roleAttribute.RoleName); });

            List<ParameterMemberInfo> parameterMemberInfoList = new List<ParameterMemberInfo>();
            foreach (var memberInfo in EvvaVik.ZalriNia.Framework.Reflection.MemberFinder.FindAllByAttribute(type, findTopType, typeof(ParameterMemberAttribute), MemberTypes.Field | MemberTypes.Property))
                parameterMemberInfoList.Add(new ParameterMemberInfo(memberInfo));
            // Wrapped read-only because one instance serves every object of the type.
            parameterMemberInfos = parameterMemberInfoList.AsReadOnly();
            List<ConnectionMemberInfo> connectionMemberInfoList;
            if (!isMasterPage)
            {
                connectionMemberInfoList = new List<ConnectionMemberInfo>();
                foreach (var memberInfo in EvvaVik.ZalriNia.Framework.Reflection.MemberFinder.FindAllByAttribute(type, findTopType, typeof(ConnectionMemberAttribute), MemberTypes.Field | MemberTypes.Property))
                    connectionMemberInfoList.Add(new ConnectionMemberInfo(memberInfo));
                connectionMemberInfos = connectionMemberInfoList.AsReadOnly();
            }
            List<ViewStateMemberInfo> viewStateMemberInfoList = new List<ViewStateMemberInfo>();
            foreach (var memberInfo in EvvaVik.ZalriNia.Framework.Reflection.MemberFinder.FindAllByAttribute(type, findTopType, typeof(ViewStateMemberAttribute), MemberTypes.Field | MemberTypes.Property))
                viewStateMemberInfoList.Add(new ViewStateMemberInfo(memberInfo));
            viewStateMemberInfos = viewStateMemberInfoList.AsReadOnly();
        }

        internal object Create(HttpContext context, IDictionary<string, ICommonDbConnection> connections)
        {
            // The instance is created from the stored type alone, so nothing from the request is
            // passed to its constructor.
            object obj = EvvaVik.ZalriNia.Framework.Reflection.InstanceCreator.Invoke<object>(type);
            InitializeTarget(context, obj, true, connections);
            return obj;
        }

        internal void InitializeTarget(HttpContext context, object obj, bool setupParameter, IDictionary<string, ICommonDbConnection> connections)
        {
            // Connections are assigned before the role check and parameter binding, so a member
            // filled from a connection is in place before validation runs.
            InitializeByConfiguration(obj, connections);
            InitializeByRequest(context, obj, setupParameter);
        }

        internal void InitializeByConfiguration(object obj, IDictionary<string, ICommonDbConnection> connections)
        {
            if (connectionMemberInfos != null)
            {
                foreach (ConnectionMemberInfo connectionMemberInfo in connectionMemberInfos)
                    connectionMemberInfo.InitializeTarget(obj, connections);
            }
        }

        internal void InitializeByRequest(HttpContext context, object obj, bool setupParameter)
        {
            // With no role attributes, every user passes, anonymous ones included.
            if (roleAttributes != null && roleAttributes.Length > 0)
            {
                // One matching role is enough. A null context.User matches nothing, so with roles
                // declared it always ends in a 403.
                bool passed = false;
                IPrincipal user = context.User;
                if (user != null)
                {
                    foreach (RoleAttribute roleAttribute in roleAttributes)
                    {
                        if (user.IsInRole(roleAttribute.RoleName))
                        {
                            passed = true;
                            break;
                        }
                    }
                }

                if (!passed)
                    throw new System.Web.HttpException(403, System.Web.HttpWorkerRequest.GetStatusDescription(403));
            }

            // When setupParameter is false, both parameter binding and validation are skipped, but
            // the role check above still runs.
            if (setupParameter)
            {
                foreach (ParameterMemberInfo parameterMemberInfo in parameterMemberInfos)
                    parameterMemberInfo.InitializeTarget(context, obj);
                // The validator is asked by the runtime type of obj, which can be a subclass of
                // the stored type.
                if (Validator.CanValidate(obj.GetType()))
                    Validator.Validate(obj);
            }
        }

        internal object SaveViewStateMember(object obj)
        {
            // Returns null rather than an empty list when no view-state members exist;
            // LoadViewStateMember treats null as nothing to restore.
            if (viewStateMemberInfos.Count == 0)
                return null;

            List<object> viewState = new List<object>(viewStateMemberInfos.Count);
            foreach (ViewStateMemberInfo viewStateMemberInfo in viewStateMemberInfos)
                viewState.Add(viewStateMemberInfo.GetMemberState(obj));
            return viewState;
        }

        internal void LoadViewStateMember(object obj, object viewState)
        {
            if (viewState == null)
                return;

            IList<object> viewStateList = viewState as IList<object>;
            // The stored list must have exactly one entry per member: for example, three members
            // and a list of two entries throw ArgumentException.
            if (viewStateList == null || viewStateList.Count != viewStateMemberInfos.Count)
                throw new ArgumentException(Resources.Argument_InvalidObject, "viewState");

            // Entries are matched to members by position, in the same order that
            // SaveViewStateMember wrote them.
            int index = 0;
            foreach (ViewStateMemberInfo viewStateMemberInfo in viewStateMemberInfos)
                viewStateMemberInfo.RestoreMemberState(obj, viewStateList[index++]);
        }
    }
}
