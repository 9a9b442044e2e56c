/*
 * Creates file-backed SQL templates for paths in its own scheme. Initialize stores the
 * configuration element and reads an optional boolean autoreload setting, which defaults to true.
 * GetInstance normalizes the path and, when the path belongs to this scheme, builds a template
 * file using that setting. The interface members are explicit and forward to the protected virtual
 * or private methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;

using EvvaVik.ZalriNia.Framework.Data.Configuration;
using EvvaVik.ZalriNia.Framework.IO;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Data {

    public class SqlTemplateFileCreator : ISqlTemplateCreator {

        public SqlTemplateFileCreator () {
        }

        private const string AutoReloadConfigurationAttributeName = "autoreload";

        private SqlTemplateCreatorElement configuration;
        private bool autoReload = true;

        public virtual string Scheme {
            get {
                return SqlTemplateFile.Scheme;
            }
        }

        public bool AutoReload {
            get {
                return this.autoReload;
            }
        }

        protected virtual SqlTemplateCreatorElement Configuration {
            get {
                return configuration;
            }
        }

        void ISqlTemplateCreator.Initialize ( SqlTemplateCreatorElement creatorElement ) {
            Initialize ( creatorElement );
        }

        SqlTemplate ISqlTemplateCreator.GetInstance ( string path, bool throwOnError, bool useManager ) {
            return GetInstance ( path, throwOnError, useManager );
        }

        [ SuppressMessage ( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "OK, Not supported." ) ]
        bool ISqlTemplateCreator.NormalizePath ( ref string path ) {
            return NormalizePath ( ref path );
        }

        protected virtual void Initialize ( SqlTemplateCreatorElement creatorElement ) {
            configuration = creatorElement;
            // A missing or empty autoreload value leaves autoReload at its default of true.
            string autoReloadString = creatorElement.AdditionalParameters[ AutoReloadConfigurationAttributeName ];
            // TryParse writes straight into the field and accepts true or false in any case. Any
            // other text throws a configuration error that points at the element's source and
            // line.
            if ( !String.IsNullOrEmpty ( autoReloadString ) && !Boolean.TryParse ( autoReloadString, out autoReload ) ) {
                ElementInformation elementInformation = creatorElement.ElementInformation;
                throw new ConfigurationErrorsException ( Utility.Format ( Resources.ConfigurationErrors_InvalidBooleanString, AutoReloadConfigurationAttributeName ),
                    elementInformation.Source, elementInformation.LineNumber );
            }
        }

        protected virtual SqlTemplate GetInstance ( string path, bool throwOnError, bool useManager ) {
            if ( path == null ) {
                throw new ArgumentNullException ( "path" );
            }
            if ( path.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyPath, "path" );
            }
            // Returns null instead of throwing when the path carries a different scheme.
            if ( !NormalizePath ( ref path ) ) {
                return null;
            }
            return new SqlTemplateFile ( path, AutoReload, throwOnError, useManager );
        }

        /// <summary>
        /// A prefix before the first colon counts as a scheme only when it is at least two
        /// characters long, so a drive letter such as C:\x is treated as a plain path. For example,
        /// with scheme S, "S:a.sql" becomes "S:" plus IOUtility.CombinePath(current directory,
        /// "a.sql"), and "T:a.sql" returns false.
        /// </summary>
        private bool NormalizePath ( ref string path ) {
            if ( path == null ) {
                throw new ArgumentNullException ( "path" );
            }
            if ( path.Length == 0 ) {
                throw new ArgumentException ( Resources.Argument_EmptyPath, "path" );
            }
            int indexOfColon = path.IndexOf ( ':' );
            if ( indexOfColon > 1 ) {
                string schemeName = path.Substring ( 0, indexOfColon );
                if ( !schemeName.Equals ( Scheme, StringComparison.OrdinalIgnoreCase ) ) {
                    return false;
                }
                path = path.Substring ( indexOfColon + 1 );
            }
            // The current directory is read on each call, so the same relative path can normalize
            // differently over time.
            path = Scheme + ":" + IOUtility.CombinePath ( Environment.CurrentDirectory, path );
            return true;
        }
    }
}
