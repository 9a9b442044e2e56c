/*
 * Builds SQL templates from paths that start with the resource scheme followed by a colon. The
 * explicit interface members forward to protected virtual methods, so a subclass can override each
 * step. Initialize keeps the configuration element for Configuration to return. GetInstance checks
 * the path, asks NormalizePath whether the scheme prefix is present, and only then constructs a
 * SqlTemplateResource.
 */
using System;

using EvvaVik.ZalriNia.Framework.Data.Configuration;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data
{
    public class SqlTemplateResourceCreator : ISqlTemplateCreator
    {
        private SqlTemplateCreatorElement configuration;

        public SqlTemplateResourceCreator()
        {
        }

        public virtual String Scheme
        {
            get
            {
                return SqlTemplateResource.Scheme;
            }
        }

        protected virtual SqlTemplateCreatorElement Configuration
        {
            get
            {
                return configuration;
            }
        }

        #region ISqlTemplateCreator Members

        void ISqlTemplateCreator.Initialize(SqlTemplateCreatorElement creatorElement)
        {
            Initialize(creatorElement);
        }

        SqlTemplate ISqlTemplateCreator.GetInstance(String path, Boolean throwOnError, Boolean useManager)
        {
            return GetInstance(path, throwOnError, useManager);
        }

        Boolean ISqlTemplateCreator.NormalizePath(ref String path)
        {
            return NormalizePath(ref path);
        }

        #endregion

        /// <summary>
        /// Only stores the element, so Configuration returns null until the interface's Initialize
        /// has been called.
        /// </summary>
        protected virtual void Initialize(SqlTemplateCreatorElement creatorElement)
        {
            configuration = creatorElement;
        }

        /// <summary>
        /// A null or empty path throws even when throwOnError is false. A path without the scheme
        /// prefix returns null rather than throwing. throwOnError and useManager are passed
        /// unchanged to the resource constructor.
        /// </summary>
        protected virtual SqlTemplate GetInstance(String path, Boolean throwOnError, Boolean useManager)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (path.Length == 0)
                throw new ArgumentException(Resources.Argument_EmptyPath, "path");

            if (!NormalizePath(ref path))
                return null;

            return new SqlTemplateResource(path, throwOnError, useManager);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK, Implements.")]
        protected virtual Boolean NormalizePath(ref String path)
        {
            // The path is never rewritten here. The match ignores case, and the colon is required,
            // so a path equal to the bare scheme returns false.
            return path.StartsWith(Scheme + ':', StringComparison.OrdinalIgnoreCase);
        }
    }
}
