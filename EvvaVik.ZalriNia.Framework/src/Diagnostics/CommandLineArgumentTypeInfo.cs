/*
 * Holds the parsing and usage metadata for one type, built by reflection from its fields and
 * properties that carry CommandLineArgumentMemberAttribute. The constructor indexes named members
 * by long name and by the first character of their short name, and keeps at most one member with
 * an empty long name as the anonymous member. It throws ArgumentException on duplicates. The
 * parser queries these indexes to route parts, then calls InitializeTarget to apply the collected
 * entries and validate the object. GetUsage renders help text either as indented lines or in
 * columns.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Text;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Reflection;
using EvvaVik.ZalriNia.Framework.Validator;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    [System.Diagnostics.DebuggerDisplay(@"\{Type = {type.FullName,nq}\}")]
    public class CommandLineArgumentTypeInfo
    {
        #region private fields
        /// <summary>
        /// Shared by all instances and used only for types the validator reports it can validate.
        /// </summary>
        static readonly ValidatableObjectValidator Validator = new ValidatableObjectValidator(typeof(CommandLineArgumentMemberAttribute));

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly Type type;

        readonly DescriptionAttribute descriptionAttribute;

        readonly IList<CommandLineArgumentMemberInfo> argumentMembers;

        readonly CommandLineArgumentMemberInfo anonymousMember;

        readonly IDictionary<string, CommandLineArgumentMemberInfo> longNames;

        readonly IDictionary<char, CommandLineArgumentMemberInfo> shortNames;
        #endregion

        #region Constructor

        internal CommandLineArgumentTypeInfo(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            this.type = type;
            // Null when the type has no Description attribute, which also leaves the type's usage
            // header out.
            descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute));

            List<CommandLineArgumentMemberInfo> argumentMembers = new List<CommandLineArgumentMemberInfo>();

            Dictionary<string, CommandLineArgumentMemberInfo> longNameDictionary = new Dictionary<string, CommandLineArgumentMemberInfo>();
            Dictionary<char, CommandLineArgumentMemberInfo> shortNameDictionary = new Dictionary<char, CommandLineArgumentMemberInfo>();

            foreach (MemberInfo notationalMemberInfo in MemberFinder.FindAllByAttribute(type, null, typeof(CommandLineArgumentMemberAttribute), MemberTypes.Field | MemberTypes.Property))
            {
                CommandLineArgumentMemberInfo memberInfo = new CommandLineArgumentMemberInfo(notationalMemberInfo);
                argumentMembers.Add(memberInfo);

                // An empty long name marks the anonymous member. It is kept out of both name
                // indexes, so only anonymous parts reach it.
                if (memberInfo.ArgumentLongName.Length == 0)
                {
                    if (anonymousMember != null)
                    {
                        throw new ArgumentException(Utility.Format(Properties.Resources.Argument_CommandLineArgumentTypeInfo_DuplicatedAnonymouseArgument, type.FullName));
                    }

                    anonymousMember = memberInfo;
                    continue;
                }

                if (longNameDictionary.ContainsKey(memberInfo.ArgumentLongName))
                {
                    throw new ArgumentException(Utility.Format(Properties.Resources.Argument_CommandLineArgumentTypeInfo_DuplicatedLongArgumentName, type.FullName, memberInfo.ArgumentLongName));
                }

                longNameDictionary.Add(memberInfo.ArgumentLongName, memberInfo);

                string shortName = memberInfo.ArgumentShortName;

                // The first character of the short name is the dictionary key.
                if (String.IsNullOrEmpty(shortName))
                {
                    continue;
                }

                if (shortNameDictionary.ContainsKey(shortName[0]))
                {
                    throw new ArgumentException(Utility.Format(Properties.Resources.Argument_CommandLineArgumentTypeInfo_DuplicatedShortArgumentName, type.FullName, shortName[0]));
                }

                shortNameDictionary.Add(shortName[0], memberInfo);
            }

            // The collections are wrapped read-only, so the metadata cannot change after
            // construction.
            this.argumentMembers = argumentMembers.AsReadOnly();
            this.longNames = new ReadOnlyDictionary<string, CommandLineArgumentMemberInfo>(longNameDictionary);
            this.shortNames = new ReadOnlyDictionary<char, CommandLineArgumentMemberInfo>(shortNameDictionary);
        }

        #endregion

        #region Properties

        internal Type TargetType
        {
            get { return type; }
        }

        internal string Description
        {
            get
            {
                return descriptionAttribute == null ? null : descriptionAttribute.Description;
            }
        }

        #endregion

        #region Methods
        #region internal
        /// <summary>
        /// Every member reads its own entries from the shared list before validation runs. A
        /// ValidationException becomes a CommandLineArgumentException: when the failing member has
        /// the attribute, the message shows its current value and names it as "--" plus its long
        /// name; otherwise it carries the validator's message. The original exception is kept as
        /// the inner exception.
        /// </summary>
        internal void InitializeTarget(IList<CommandLineArgumentEntry> arguments, object obj)
        {
            foreach (CommandLineArgumentMemberInfo member in argumentMembers)
            {
                member.InitializeTarget(arguments, obj);
            }

            if (!Validator.CanValidate(obj.GetType()))
            {
                return;
            }

            try
            {
                Validator.Validate(obj);
            }
            catch (EvvaVik.ZalriNia.Framework.Validator.ValidationException ex)
            {
                if (ex.MemberInfo != null)
                {
                    CommandLineArgumentMemberAttribute memberAttribute = (CommandLineArgumentMemberAttribute)Attribute.GetCustomAttribute(ex.MemberInfo, typeof(CommandLineArgumentMemberAttribute));

                    if (memberAttribute != null)
                    {
                        // The value is read back from the object after the members were set, so
                        // the message shows what was actually assigned.
                        throw new CommandLineArgumentException(Utility.Format(Properties.Resources.CommandLineArgument_InvalidArgumentValue, MemberValueAccessor.GetInstance(ex.MemberInfo).GetValue(obj)), "--" + memberAttribute.ArgumentLongName, ex);
                    }
                }

                throw new CommandLineArgumentException(Utility.Format(Properties.Resources.CommandLineArgument_InvalidArgument, ex.Message), ex);
            }
        }

        internal bool DefinedAnonymous()
        {
            return anonymousMember != null;
        }

        internal bool DefinedArgumentName(string longName)
        {
            return longNames.ContainsKey(longName);
        }

        internal bool DefinedArgumentName(char shortName)
        {
            return shortNames.ContainsKey(shortName);
        }

        internal bool NeedValueForShort(char shortName)
        {
            CommandLineArgumentMemberInfo memberInfo;

            // Returns false for an unknown short name, as well as for one whose member needs no
            // value.
            return shortNames.TryGetValue(shortName, out memberInfo) && memberInfo.NeedValueForShort;
        }

        internal string GetUsage(int? maxWidth)
        {
            StringBuilder builder = new StringBuilder();

            // A null dictionary means no short name counts as already shown, so every short name
            // is printed.
            GetUsage(builder, null, maxWidth);

            return builder.ToString();
        }

        /// <summary>
        /// In column mode the description starts at column 29 and is wrapped to at least 30
        /// characters. Without a width, each description follows on its own line, indented by a
        /// tab. The short names written here are added to the dictionary, so later types sharing it
        /// skip them.
        /// </summary>
        internal void GetUsage(StringBuilder builder, IDictionary<string, CommandLineArgumentTypeInfo> shortNameDictionary, int? maxWidth)
        {
            string description = Description;

            if (description != null)
            {
                builder.AppendLine(Description);
            }

            foreach (CommandLineArgumentMemberInfo member in argumentMembers)
            {
                string argumentLongName = member.ArgumentLongName;

                // Hidden members, and the unnamed member without a name label, are left out of
                // the usage text but can still be parsed.
                if ((argumentLongName.Length == 0 && String.IsNullOrEmpty(member.NameLabel)) || member.MemberAttribute.Hide)
                {
                    continue;
                }

                StringBuilder nameLine = new StringBuilder(80);
                string nameLabel = member.NameLabel;
                int width;

                if (!String.IsNullOrEmpty(nameLabel))
                {
                    nameLine.Append("  ");
                    nameLine.Append(nameLabel);

                    // The width counts the two leading spaces plus the fixed-width column count of
                    // the label.
                    width = 2 + TextUtility.GetFixedWidthColumn(nameLabel);
                }
                else
                {
                    string argumentShortName = member.ArgumentShortName;

                    // The short name is printed only if no earlier type has claimed it, and the
                    // claim is then recorded.
                    if (!String.IsNullOrEmpty(argumentShortName) && (shortNameDictionary == null || !shortNameDictionary.ContainsKey(argumentShortName)))
                    {
                        nameLine.Append("  -");
                        nameLine.Append(argumentShortName);
                        nameLine.Append(", --");

                        if (shortNameDictionary != null)
                        {
                            shortNameDictionary.Add(argumentShortName, this);
                        }
                    }
                    else
                    {
                        // In column mode, six spaces before "--" match the eight characters of "
                        // -x, --", so the long names line up.
                        nameLine.Append(maxWidth == null ? "  --" : "      --");
                    }

                    // The prefix counts as eight characters. The width is used only in column
                    // mode, where both prefixes are eight long.
                    width = 8 + argumentLongName.Length;
                    nameLine.Append(argumentLongName);

                    // Allowed shows "[=VALUE]" except for booleans, Required shows "=VALUE", and
                    // any other option adds nothing. For example, "  -o, --output=VALUE" has width
                    // 8 + 6 + 6 = 20.
                    switch (member.MemberAttribute.ValueSpecificationOption)
                    {
                        case ValueSpecificationOption.Allowed:
                            if (member.IsBoolean == false)
                            {
                                nameLine.Append("[=VALUE]");

                                width += 8;
                            }
                            break;

                        case ValueSpecificationOption.Required:
                            nameLine.Append("=VALUE");

                            width += 6;
                            break;
                    }
                }

                StringBuilder descriptionBuilder = new StringBuilder();
                if (member.MemberAttribute.IsRequired)
                {
                    descriptionBuilder.Append(Properties.Resources.CommandLineArgumentTypeInfo_Required);
                }
                descriptionBuilder.Append(member.Description);

                if (descriptionBuilder.Length > 0)
                {
                    if (maxWidth == null)
                    {
                        nameLine.AppendLine();
                        nameLine.Append('\t');
                    }
                    else
                    {
                        // A name shorter than column 29 is padded to it, so the width of 20 above
                        // gets 9 spaces.
                        if (width < 29)
                        {
                            nameLine.Append(' ', 29 - width);
                        }
                        else
                        {
                            // A name that reaches column 29 goes on a line of its own, and the
                            // description starts on the next line after 29 spaces.
                            builder.AppendLine(nameLine.ToString());
                            nameLine.Length = 0;
                            nameLine.Append("                             ");
                        }
                    }

                    nameLine.Append(descriptionBuilder);

                    if (maxWidth != null)
                    {
                        // Math.Max keeps the wrap width at least 30, which leaves room past the
                        // 29-column indent.
                        builder.AppendLine(TextUtility.ApplyFixedWidthWordWrap(nameLine.ToString(), Math.Max(maxWidth.Value, 30), 29));
                        continue;
                    }
                }

                // Reached for members without a description, and in the layout without columns.
                builder.AppendLine(nameLine.ToString());
            }
        }
        #endregion

        #endregion
    }
}
