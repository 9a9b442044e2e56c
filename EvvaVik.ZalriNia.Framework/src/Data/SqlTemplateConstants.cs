/*
 * Generates a SQL template in memory from an assembly's public constants and enumeration values,
 * chosen by a path of the form constants:assembly/namespace/prefix. The constructor splits and
 * checks the path, GetStream renders the text and encodes it as UTF-8, and the base class parses
 * that stream like any template file. Each const field of a public static class becomes one
 * name=value line, and each enumeration value becomes two lines, one holding its name and one its
 * number.
 */
namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Properties;

    /// <summary>
    /// Represents a SQL template built from the public constants and enumerations of an assembly.
    /// </summary>
    public class SqlTemplateConstants : SqlTemplate
    {
        /// <summary>
        /// Separates the assembly, namespace and prefix parts of the path, and joins the assembly
        /// name to a relative path in ResolveAbsolutePath.
        /// </summary>
        private const char Separator = '/';

        private readonly Assembly assembly;
        private readonly string @namespace;
        private readonly string prefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateConstants"/> class with the specified path.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateConstants(string path)
            : this(path, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTemplateConstants"/> class with the specified path.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public SqlTemplateConstants(string path, bool throwOnError)
            : this(path, throwOnError, false)
        {
        }

        /// <summary>
        /// Split runs on the normalized Path rather than the raw argument. The namespace is checked
        /// only when throwOnError is set; otherwise a namespace with no types just produces a
        /// template with no constants.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        internal SqlTemplateConstants(string path, bool throwOnError, bool useManager)
            : base(Utility.NormalizeScheme(Scheme, path), throwOnError, useManager)
        {
            string assemblyPart, namespacePart, prefixPart;
            Split(this.Path, out assemblyPart, out namespacePart, out prefixPart);

            if (assemblyPart == null)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlTemplateConstants_InvalidPath, path), "path");
            }

            this.assembly = Assembly.Load(assemblyPart);
            if (this.assembly == null)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlTemplateConstants_InvalidAssemblyName, path), "path");
            }

            if (throwOnError && (namespacePart != null) && !ExistsNamespace(this.assembly, namespacePart))
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_SqlTemplateConstants_NamespaceNotFound, path), "path");
            }

            // A null namespace matches only types in the global namespace when contents are built,
            // because the comparison there is exact.
            this.@namespace = namespacePart;
            this.prefix = prefixPart;
        }

        /// <inheritdoc/>
        protected override Stream GetStream()
        {
            string contents = this.BuildTemplateContents();
            byte[] data = Encoding.UTF8.GetBytes(contents);
            return new MemoryStream(data);
        }

        /// <inheritdoc/>
        protected override string ResolveAbsolutePath(string relativePath)
        {
            // A path that is neither this assembly's full name nor begins with it followed by a
            // slash is treated as relative to this assembly, so "Other.Ns" becomes constants:, the
            // full name, a slash and Other.Ns; any other path only gets the scheme prepended.
            if (!relativePath.Equals(this.assembly.FullName, StringComparison.OrdinalIgnoreCase) &&
                !relativePath.StartsWith(this.assembly.FullName + Separator, StringComparison.OrdinalIgnoreCase))
            {
                return Utility.Format("{0}:{1}{2}{3}", Scheme, this.assembly.FullName, Separator, relativePath);
            }

            return Scheme + ":" + relativePath;
        }

        private static bool ExistsNamespace(Assembly assembly, string @namespace)
        {
            foreach (TypeInfo typeInfo in assembly.DefinedTypes)
            {
                if (typeInfo.Namespace == @namespace)
                {
                    return true;
                }
            }

            return false;
        }

        private static void Split(string path, out string assemblyPart, out string namespacePart, out string prefixPart)
        {
            // Skips the scheme and its colon and splits into at most three parts, so a prefix may
            // itself contain slashes: "constants:MyAsm/My.Ns/p_" gives MyAsm, My.Ns and p_, and
            // "constants:MyAsm" gives only the assembly.
            string[] values = path.Substring(Scheme.Length + 1).Split(new[] { Separator }, 3);

            assemblyPart = null;
            namespacePart = null;
            prefixPart = null;

            if (values.Length == 0)
            {
                return;
            }
            assemblyPart = values[0].Trim();

            if (values.Length <= 1)
            {
                return;
            }
            namespacePart = values[1].Trim();
            // An empty or blank namespace or prefix becomes null; for example
            // "constants:MyAsm//p_" has a prefix but no namespace.
            if (namespacePart.Length == 0)
            {
                namespacePart = null;
            }

            if (values.Length <= 2)
            {
                return;
            }
            prefixPart = values[2].Trim();
            if (prefixPart.Length == 0)
            {
                prefixPart = null;
            }
        }

        private string BuildTemplateContents()
        {
            StringBuilder builder = new StringBuilder();

            // The header declares the same encoding that GetStream uses to produce the bytes.
            builder.AppendLine("@encoding UTF-8");
            foreach (TypeInfo typeInfo in this.assembly.DefinedTypes)
            {
                BuildTemplateContents(builder, typeInfo);
            }

            return builder.ToString();
        }

        private void BuildTemplateContents(StringBuilder builder, TypeInfo typeInfo)
        {
            if (typeInfo.Namespace != this.@namespace)
            {
                return;
            }

            // Nested types report IsPublic as false, so only top-level public types contribute.
            if (!typeInfo.IsPublic)
            {
                return;
            }

            // Static classes are marked both abstract and sealed in metadata, and this pair of
            // flags selects them.
            if (typeInfo.IsClass && typeInfo.IsAbstract && typeInfo.IsSealed)
            {
                // Output the static constant.
                foreach (FieldInfo fieldInfo in typeInfo.DeclaredFields)
                {
                    this.BuildTemplateContents(builder, fieldInfo);
                }
            }

            if (typeInfo.IsEnum)
            {
                // Output the enumeration constant.
                foreach (Enum enumValue in Enum.GetValues(typeInfo))
                {
                    this.BuildTemplateContents(builder, typeInfo, enumValue);
                }
            }
        }

        private void BuildTemplateContents(StringBuilder builder, FieldInfo fieldInfo)
        {
            // Only const fields are written; static readonly fields and instance fields are
            // skipped.
            if (!fieldInfo.IsPublic || !fieldInfo.IsLiteral)
            {
                return;
            }

            if (this.prefix != null)
            {
                builder.Append(this.prefix);
            }
            builder.Append(fieldInfo.DeclaringType.Name);
            builder.Append('.');
            builder.Append(fieldInfo.Name);
            builder.Append('=');

            // For example, const string Name = "O'Brien" in type T with prefix "p_" is written as
            // p_T.Name='O''Brien'; a char is quoted the same way. A null constant is written as
            // NULL.
            object value = fieldInfo.GetRawConstantValue();
            if (value == null)
            {
                builder.Append("NULL");
            }
            else if (value is bool)
            {
                // Booleans are written as 1 and 0, as the parameter literals are.
                builder.Append((bool)value ? '1' : '0');
            }
            else if (fieldInfo.FieldType.IsPrimitive && !(value is char))
            {
                // Numeric primitives are written unquoted in the invariant culture, so a double
                // 1.5 is written as 1.5 whatever the current culture; chars fall through to the
                // quoted branch.
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                // Strings and any other non-primitive constants are quoted, with embedded single
                // quotes doubled.
                string valueString = value.ToString();
                builder.Append('\'');
                builder.Append(valueString.Replace("'", "''"));
                builder.Append('\'');
            }

            builder.AppendLine();
        }

        /// <summary>
        /// Each enumeration value writes two lines. For enum Color { Red = 2 } with no prefix these
        /// are Color.Red='Red' and Color.Red;D=2.
        /// </summary>
        private void BuildTemplateContents(StringBuilder builder, TypeInfo typeInfo, Enum enumValue)
        {
            string valueString = enumValue.ToString("G");

            if (this.prefix != null)
            {
                builder.Append(this.prefix);
            }
            builder.Append(typeInfo.Name);
            builder.Append('.');
            builder.Append(valueString);

            builder.Append("='");
            builder.Append(valueString.Replace("'", "''"));
            builder.Append('\'');
            builder.AppendLine();

            if (this.prefix != null)
            {
                builder.Append(this.prefix);
            }
            builder.Append(typeInfo.Name);
            builder.Append('.');
            builder.Append(valueString);

            builder.Append(";D=");
            builder.AppendLine(enumValue.ToString("D"));
        }

        #region Parameters

        /// <summary>
        /// Represents the scheme string.
        /// </summary>
        public static readonly string Scheme = "constants";

        #endregion
    }
}
