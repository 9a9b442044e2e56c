/*
 * Describes one command-line argument that a field or property accepts: its long name, which is
 * fixed at construction, plus an optional one-character short name, a type, a required flag, a
 * value specification, a default value and a hide flag. The usage builder and the type metadata
 * read these settings. Setting DefaultValue also sets the internal HasDefaultValue flag, so an
 * explicit null default can be told apart from no default at all.
 */
using System;
using EvvaVik.ZalriNia.Framework.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class CommandLineArgumentMemberAttribute : Attribute
    {
        #region private fields

        /// <summary>
        /// Null when the parameterless constructor is used. An empty string makes the short-name
        /// setter reject every value, null included.
        /// </summary>
        readonly string argumentLongName;

        string argumentShortName;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        Type type;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool isRequired;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        ValueSpecificationOption valueSpecificationOption;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        object defaultValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool hide;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        bool hasDefaultValue;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandLineArgumentMemberAttribute()
            : this(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommandLineArgumentMemberAttribute(string argumentLongName)
        {
            this.argumentLongName = argumentLongName;
        }
        #endregion

        #region Properties

        public string ArgumentLongName
        {
            get { return argumentLongName; }
        }

        public string ArgumentShortName
        {
            get
            {
                // Null is returned as empty, so callers can test the result with IsNullOrEmpty or
                // Length and need no null check.
                return argumentShortName ?? String.Empty;
            }
            set
            {
                // The && operators bind before ||. An empty long name rejects any value, null
                // included. Otherwise null clears the short name, a value such as "v" is accepted,
                // and "" or "ab" throws.
                if (argumentLongName != null && argumentLongName.Length == 0 || value != null && value.Length != 1)
                {
                    throw new ArgumentException(Properties.Resources.Argument_ShortName_Invalid);
                }

                argumentShortName = value;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public Type Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsRequired
        {
            get { return isRequired; }
            set { isRequired = value; }
        }

        public bool IsRequiredOption
        {
            get { return valueSpecificationOption == ValueSpecificationOption.Required; }
            // False always stores Allowed, so it replaces any other option that was set earlier
            // through ValueSpecificationOption.
            set { valueSpecificationOption = value ? ValueSpecificationOption.Required : ValueSpecificationOption.Allowed; }
        }

        public ValueSpecificationOption ValueSpecificationOption
        {
            get { return valueSpecificationOption; }
            set { valueSpecificationOption = value; }
        }

        public object DefaultValue
        {
            get { return defaultValue; }
            set
            {
                defaultValue = value;
                // The flag is set even when the value is null, so an explicit null default still
                // counts as a default.
                hasDefaultValue = true;
            }
        }

        public bool Hide
        {
            get { return hide; }
            set { hide = value; }
        }

        internal bool HasDefaultValue
        {
            get { return hasDefaultValue; }
        }
        #endregion
    }
}
