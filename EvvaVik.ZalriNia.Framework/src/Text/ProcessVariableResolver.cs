namespace EvvaVik.ZalriNia.Framework.Text {
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using EvvaVik.ZalriNia.Framework.Reflection;

    /// <summary>
    /// Resolves variables that read a member of the current process, e.g. <c>process:Id</c> or
    /// <c>process:StartTime:yyyyMMdd</c>.
    /// </summary>
    [DebuggerDisplay("\\{{Name}\\}")]
    public class ProcessVariableResolver : VariableResolver {
        /// <summary>
        /// The default namespace of this variable resolver.
        /// </summary>
        public const string DefaultNamespace = "process";

        /// <summary>
        /// Initializes a new <see cref="ProcessVariableResolver"/> instance that responds to commands
        /// prefixed using the specified <see paramref="namespace"/> parameter.
        /// </summary>
        /// <param name="namespace">Command prefix.</param>
        public ProcessVariableResolver(string @namespace) : base(@namespace) {
        }

        /// <summary>The default constructor.</summary>
        /// <remarks>Uses the <see cref="DefaultNamespace"/> as the command prefix.</remarks>
        protected ProcessVariableResolver() : this(DefaultNamespace) { }

        /// <summary>
        /// The item is a member path of <see cref="Process"/> read through
        /// <see cref="MemberBinder"/>; the argument, if any, formats a formattable value.
        /// </summary>
        protected override bool TryGetValue(string command, string defaultValue, CultureInfo culture, CultureInfo uiCulture, ref string value) {
            string ns, member, format;
            if (!Parse(command, out ns, out member, out format) || !string.Equals(Namespace, ns, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(member)) {
                return false;
            }

            object memberValue;
            using (Process process = Process.GetCurrentProcess()) {
                memberValue = MemberBinder.GetValue(process, member);
            }

            IFormattable formattable = memberValue as IFormattable;
            value = (formattable != null ? formattable.ToString(format, culture) : (memberValue != null ? memberValue.ToString() : null)) ?? defaultValue;
            return true;
        }

        /// <summary>The default instance.</summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", Justification = "OK, ReadOnly.")]
        public static readonly ProcessVariableResolver Default = new ProcessVariableResolver();
    }
}
