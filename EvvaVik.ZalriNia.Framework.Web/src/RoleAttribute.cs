using System;

namespace EvvaVik.ZalriNia.Framework.Web
{
    /// <summary>
    /// Specifies the supported application security roles.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RoleAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets a page carry several of these attributes, one role each.
        /// </summary>
        private readonly string roleName;

        /// <summary>
        /// Initializes a new instance of the RoleAttribute class.
        /// </summary>
        /// <param name="roleName">The name of the security role.</param>
        public RoleAttribute(string roleName)
        {
            // A null role name is stored as an empty string, so RoleName never returns null.
            if (roleName == null) roleName = string.Empty;
            this.roleName = roleName;
        }

        /// <summary>
        /// Gets the name of the security role associated with a page.
        /// </summary>
        /// <returns>The name of the security role associated with a page.</returns>
        public string RoleName
        {
            get { return roleName; }
        }
    }
}
