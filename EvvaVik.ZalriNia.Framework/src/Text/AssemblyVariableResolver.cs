namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;

    /// <summary>
    /// Resolves variables that describe an assembly: <c>assembly:Name</c>, <c>assembly:Version</c>,
    /// and the text of its <c>Assembly*Attribute</c>s by the part of the name between, e.g.
    /// <c>assembly:FileVersion</c> or <c>assembly:Title</c>.
    /// </summary>
    [DebuggerDisplay("\\{{Name}\\}")]
    public class AssemblyVariableResolver : VariableResolver {
        /// <summary>
        /// The default namespace of this variable resolver.
        /// </summary>
        public const string DefaultNamespace = "assembly";

        private readonly Assembly assembly;

        /// <summary>
        /// Initializes a new <see cref="AssemblyVariableResolver"/> for <paramref name="assembly"/>
        /// that uses the <see cref="DefaultNamespace"/> as the command prefix.
        /// </summary>
        public AssemblyVariableResolver(Assembly assembly) : base(DefaultNamespace) {
            if (assembly == null) {
                throw new ArgumentNullException("assembly");
            }

            this.assembly = assembly;
        }

        protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
            string ns, item;
            if (!Parse(command, out ns, out item) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(item)) {
                return false;
            }

            AssemblyName name = this.assembly.GetName();
            if (string.Equals(item, "Name", StringComparison.OrdinalIgnoreCase)) {
                value = name.Name;
                return true;
            }

            if (string.Equals(item, "Version", StringComparison.OrdinalIgnoreCase)) {
                value = name.Version != null ? name.Version.ToString() : defaultValue;
                return true;
            }

            // e.g. "FileVersion" reads AssemblyFileVersionAttribute.Version: the attribute's one
            // public text property.
            foreach (object attribute in this.assembly.GetCustomAttributes(false)) {
                Type attributeType = attribute.GetType();
                if (!string.Equals(attributeType.Name, "Assembly" + item + "Attribute", StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }

                foreach (PropertyInfo property in attributeType.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                    if (property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0) {
                        value = (string)property.GetValue(attribute, null) ?? defaultValue;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
