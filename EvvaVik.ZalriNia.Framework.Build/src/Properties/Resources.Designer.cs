namespace EvvaVik.ZalriNia.Framework.Build.Properties {
    using System.Reflection;
    
    
    /// <summary>
    ///   Provides access to localized resource strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EvvaVik.ZalriNia.Framework.Build.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Argument must be non-negative..
        /// </summary>
        internal static string ArgumentOutOfRange_NeedNonNegNum {
            get {
                return ResourceManager.GetString("ArgumentOutOfRange_NeedNonNegNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compile &quot;{0}&quot; to &quot;{1}&quot;..
        /// </summary>
        internal static string Log_ClosureCompiler_Compile {
            get {
                return ResourceManager.GetString("Log_ClosureCompiler_Compile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of &apos;{0}&apos; ({1} items) and &apos;{2}&apos; ({3} items) must be equal..
        /// </summary>
        internal static string Log_ClosureCompiler_InvalidSourcesAndOutputs {
            get {
                return ResourceManager.GetString("Log_ClosureCompiler_InvalidSourcesAndOutputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source file not found &quot;{0}&quot;..
        /// </summary>
        internal static string Log_ClosureCompiler_ResourceNotFound {
            get {
                return ResourceManager.GetString("Log_ClosureCompiler_ResourceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Analyze &quot;{0}&quot; by JSLint4Java..
        /// </summary>
        internal static string Log_JSLint4Java_Analyze {
            get {
                return ResourceManager.GetString("Log_JSLint4Java_Analyze", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Specified the invalid options &quot;{0}&quot;..
        /// </summary>
        internal static string Log_JSLint4Java_InvalidOptions {
            get {
                return ResourceManager.GetString("Log_JSLint4Java_InvalidOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of &apos;{0}&apos; ({1} items) and &apos;{2}&apos; ({3} items) must be equal..
        /// </summary>
        internal static string Log_JSLint4Java_InvalidSourcesAndOutputs {
            get {
                return ResourceManager.GetString("Log_JSLint4Java_InvalidSourcesAndOutputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jar file not found &quot;{0}&quot;..
        /// </summary>
        internal static string Log_JSLint4Java_JarFileNotFound {
            get {
                return ResourceManager.GetString("Log_JSLint4Java_JarFileNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source file not found &quot;{0}&quot;..
        /// </summary>
        internal static string Log_JSLint4Java_ResourceNotFound {
            get {
                return ResourceManager.GetString("Log_JSLint4Java_ResourceNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The number of &apos;{0}&apos; ({1} items) and &apos;{2}&apos; ({3} items) tasks must be equal..
        /// </summary>
        internal static string Log_StringReplace_InvalidOldAndNewValues {
            get {
                return ResourceManager.GetString("Log_StringReplace_InvalidOldAndNewValues", resourceCulture);
            }
        }
    }
}
