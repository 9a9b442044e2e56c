/*
 * Creates SqlTemplateConstants templates for paths that start with the creator's Scheme followed
 * by a colon, ignoring case. The explicit interface members only forward to protected virtual
 * methods, so subclasses change behaviour by overriding those. Initialize just stores the
 * configuration element for the Configuration property.
 */
using EvvaVik.ZalriNia.Framework.Data.Configuration;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {
    public class SqlTemplateConstantsCreator : ISqlTemplateCreator {
        private SqlTemplateCreatorElement configuration;

        public SqlTemplateConstantsCreator() {
        }

        public virtual string Scheme {
            get { return SqlTemplateConstants.Scheme; }
        }

        protected virtual SqlTemplateCreatorElement Configuration {
            get { return this.configuration; }
        }

        void ISqlTemplateCreator.Initialize(SqlTemplateCreatorElement creatorElement) {
            this.Initialize(creatorElement);
        }

        SqlTemplate ISqlTemplateCreator.GetInstance(string path, bool throwOnError, bool useManager) {
            return this.GetInstance(path, throwOnError, useManager);
        }

        bool ISqlTemplateCreator.NormalizePath(ref string path) {
            return this.NormalizePath(ref path);
        }

        protected virtual void Initialize(SqlTemplateCreatorElement creatorElement) {
            this.configuration = creatorElement;
        }

        /// <summary>
        /// A null or empty path throws whatever throwOnError says. A path without the scheme
        /// returns null instead of a template.
        /// </summary>
        protected virtual SqlTemplate GetInstance(string path, bool throwOnError, bool useManager) {
            if(path == null) {
                throw new System.ArgumentNullException("path");
            }
            if(path.Length == 0) {
                throw new System.ArgumentException(Resources.Argument_EmptyPath, "path");
            }
            if(!this.NormalizePath(ref path)) {
                return null;
            }
            return new SqlTemplateConstants(path, throwOnError, useManager);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK, Implements.")]
        protected virtual bool NormalizePath(ref string path) {
            // The path is only tested, never rewritten. If Scheme were "abc", then "ABC:x" would
            // match, but "abcx" and "abc" would not.
            return path.StartsWith(this.Scheme + ":", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
