/*
 * Turns a command line into values on one or more argument objects, and builds usage text from the
 * attribute metadata of their types. The command line arrives either as one string, which
 * CommandLineArgumentEnumerator splits, or as a sequence of parts. Parse wraps each object in an
 * ArgumentTarget, which holds the type's metadata and the entries collected for it.
 * ParseCommandLineValue then sorts each part into long (--name[=value]), short (-abc) or
 * anonymous, and ArgumentTargetCollection.RelateArgument routes it to every target whose type
 * defines it. Members are written only in the final InitializeTargets step, so an unknown part
 * throws CommandLineArgumentException before any target is initialised.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// CommandLineArgumentParser
    /// </summary>
    public static class CommandLineArgumentParser
    {
        #region private fields

        /// <summary>
        /// Here "--out=a=b" gives name "out" and value "a=b", because the name stops at the first
        /// '='. "--x=" gives a successful value group holding an empty string. "--x" gives no value
        /// group. "--=v" fails to match and falls through to short parsing.
        /// </summary>
        static readonly Regex LongArgumentRegex = new Regex(@"^--(?<name>[^=]+)(?:=(?<value>.*))?$", RegexOptions.Compiled);

        #endregion

        #region Methods

        #region public

        #region static method

        #region CreateUsage

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static string CreateUsage<T>()
        {
            return CreateUsage(typeof(T));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static string CreateUsage<T>(int maxWidth)
        {
            return CreateUsage(typeof(T), maxWidth);
        }

        public static string CreateUsage(Type type)
        {
            // A null width selects the layout without columns, where each description goes on the
            // line after its name, indented by a tab.
            return CommandLineArgumentTypeInfoManager.Get(type).GetUsage(null);
        }

        public static string CreateUsage(Type type, int maxWidth)
        {
            return CommandLineArgumentTypeInfoManager.Get(type).GetUsage(maxWidth);
        }

        public static string CreateUsage(IList<Type> types)
        {
            // The null literal can only bind to the int? parameter, so this call reaches the
            // private overload.
            return CreateUsage(types, null);
        }

        public static string CreateUsage(IList<Type> types, int maxWidth)
        {
            // The cast to int? selects the private overload. Without it, this call would resolve
            // back to this same method and recurse without end.
            return CreateUsage(types, (int?)maxWidth);
        }

        public static string CreateUsage(IList<object> argumentBeans)
        {
            return CreateUsage(argumentBeans, null);
        }

        public static string CreateUsage(IList<object> argumentBeans, int maxWidth)
        {
            return CreateUsage(argumentBeans, (int?)maxWidth);
        }

        #endregion

        #region Parse

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Parse<T>(string commandLine) where T : new()
        {
            // The new() constraint requires a public parameterless constructor, and the object is
            // filled in place by the non-generic overload.
            T result = new T();

            Parse(commandLine, result);

            return result;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Parse<T>(IEnumerable<string> enumerable) where T : new()
        {
            T result = new T();

            Parse(enumerable, result);

            return result;
        }

        public static void Parse(string commandLine, object argumentBean)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException("commandLine");
            }

            if (argumentBean == null)
            {
                throw new ArgumentNullException("argumentBean");
            }

            ArgumentTargetCollection argumentTargets = new ArgumentTargetCollection();
            argumentTargets.Add(new ArgumentTarget(argumentBean));

            // The command line string is split into parts by CommandLineArgumentEnumerator before
            // the shared walk.
            ParseCommandLineValue(argumentTargets, new CommandLineArgumentEnumerator(commandLine));

            // Values are applied and validated only after every part has been routed.
            argumentTargets.InitializeTargets();
        }

        public static void Parse(string commandLine, IList<object> argumentBeans)
        {
            if (commandLine == null)
            {
                throw new ArgumentNullException("commandLine");
            }

            if (argumentBeans == null)
            {
                throw new ArgumentNullException("argumentBeans");
            }

            // Null objects in the list are skipped. If no target remains, any part at all throws
            // as unrecognized, and an empty command line does nothing.
            ArgumentTargetCollection argumentTargets = ArgumentTargetCollection.CreateFrom(argumentBeans);

            ParseCommandLineValue(argumentTargets, new CommandLineArgumentEnumerator(commandLine));

            argumentTargets.InitializeTargets();
        }

        public static void Parse(IEnumerable<string> enumerable, object argumentBean)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }

            if (argumentBean == null)
            {
                throw new ArgumentNullException("argumentBean");
            }

            ArgumentTargetCollection argumentTargets = new ArgumentTargetCollection();
            argumentTargets.Add(new ArgumentTarget(argumentBean));

            // The same enumerator is handed on, so a short option that needs a value can advance
            // it and take the following part.
            ParseCommandLineValue(argumentTargets, enumerable.GetEnumerator());

            argumentTargets.InitializeTargets();
        }

        public static void Parse(IEnumerable<string> enumerable, IList<object> argumentBeans)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException("enumerable");
            }

            if (argumentBeans == null)
            {
                throw new ArgumentNullException("argumentBeans");
            }

            ArgumentTargetCollection argumentTargets = ArgumentTargetCollection.CreateFrom(argumentBeans);

            ParseCommandLineValue(argumentTargets, enumerable.GetEnumerator());

            argumentTargets.InitializeTargets();
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Methods

        #region private

        /// <summary>
        /// Null types and repeated types are skipped. One short-name dictionary is shared by all
        /// types, so a short name is printed only for the first type that shows it, and later types
        /// list that member by its long name only.
        /// </summary>
        static string CreateUsage(IList<Type> types, int? maxWidth)
        {
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            Dictionary<Type, bool> typeDictionary = new Dictionary<Type, bool>(types.Count);
            Dictionary<string, CommandLineArgumentTypeInfo> shortNameDictionary = new Dictionary<string, CommandLineArgumentTypeInfo>();
            StringBuilder builder = new StringBuilder();

            foreach (Type targetType in types)
            {
                if (targetType == null || typeDictionary.ContainsKey(targetType))
                {
                    continue;
                }

                typeDictionary.Add(targetType, true);

                CommandLineArgumentTypeInfo argumentTypeInfo = CommandLineArgumentTypeInfoManager.Get(targetType);

                // A blank line goes only before a type that has a description, and only when text
                // has already been written.
                if (builder.Length > 0 && argumentTypeInfo.Description != null)
                {
                    builder.AppendLine();
                }

                argumentTypeInfo.GetUsage(builder, shortNameDictionary, maxWidth);
            }

            return builder.ToString();
        }

        static string CreateUsage(IList<object> argumentBeans, int? maxWidth)
        {
            if (argumentBeans == null)
            {
                throw new ArgumentNullException("argumentBeans");
            }

            // Each object's runtime type is used, so a derived class describes its own members.
            List<Type> types = new List<Type>(argumentBeans.Count);

            foreach (object argumentBean in argumentBeans)
            {
                if (argumentBean != null)
                {
                    types.Add(argumentBean.GetType());
                }
            }

            return CreateUsage(types, maxWidth);
        }

        /// <summary>
        /// After a bare "--", every later part is anonymous. For example, the parts "-v",
        /// "--name=x", "file", "--", "-z" give a short option v, a long option name with value x,
        /// the anonymous "file", and then the anonymous "-z".
        /// </summary>
        static void ParseCommandLineValue(ArgumentTargetCollection argumentTargets, IEnumerator<string> partEnumerator)
        {
            bool isAnonymous = false;

            while (partEnumerator.MoveNext())
            {
                string part = partEnumerator.Current;

                // Null parts are skipped.
                if (part == null)
                {
                    continue;
                }

                if (isAnonymous)
                {
                    ParseAnonymousArgumentPart(argumentTargets, part);
                    continue;
                }

                switch (part)
                {
                    // A lone "-" is dropped without effect.
                    case "-":
                        continue;
                    case "--":
                        isAnonymous = true;
                        continue;
                }

                // Long form is tried first. Short parsing claims every part that starts with '-',
                // so only parts without that prefix, including "", reach the anonymous fallback.
                if (ParseLongArgumentPart(argumentTargets, part) ||
                    ParseShortArgumentPart(argumentTargets, partEnumerator, part))
                {
                    continue;
                }

                ParseAnonymousArgumentPart(argumentTargets, part);
            }
        }

        static void ParseAnonymousArgumentPart(ArgumentTargetCollection argumentTargets, string part)
        {
            argumentTargets.RelateArgument(part);
        }

        /// <summary>
        /// Returns false only when the regex fails. Once the part matches, an unknown name throws
        /// instead of falling through.
        /// </summary>
        static bool ParseLongArgumentPart(ArgumentTargetCollection argumentTargets, string part)
        {
            Match match = LongArgumentRegex.Match(part);

            if (!match.Success)
            {
                return false;
            }

            string name = match.Groups["name"].Value;
            Group valueGroup = match.Groups["value"];

            // The value is null when no '=' was present, so the member can tell "--x" from "--x=".
            argumentTargets.RelateArgument(name, valueGroup.Success ? valueGroup.Value : null, part);

            return true;
        }

        static bool ParseShortArgumentPart(ArgumentTargetCollection argumentTargets, IEnumerator<string> partEnumerator, string part)
        {
            if (part.Length == 0 || part[0] != '-')
            {
                return false;
            }

            // Treats each character after the dash as a bundled short name, and skips any further
            // '-'. The loop stops once an option has taken its value from the rest of this part or
            // from the next part. For "-vo file", with v a flag and o needing a value, o has no
            // characters left after it, so it takes "file".
            for (int index = 1; index < part.Length; index++)
            {
                char name = part[index];
                if (name == '-')
                {
                    continue;
                }
                if (argumentTargets.RelateArgument(name, part, index, partEnumerator))
                {
                    break;
                }
            }
            // The part is reported as handled even when no character took a value. Unknown
            // characters have already thrown.
            return true;
        }
        #endregion

        /// <summary>
        /// Pairs one argument object with its type metadata and the entries collected for it during
        /// the walk.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay(@"\{Type = {typeInfo.TargetType.FullName,nq} Count = {arguments.Count}\}")]
        sealed class ArgumentTarget
        {
            #region private fields

            readonly object argumentBean;

            readonly CommandLineArgumentTypeInfo typeInfo;

            readonly IList<CommandLineArgumentEntry> arguments = new List<CommandLineArgumentEntry>();
            #endregion

            #region Constructor
            internal ArgumentTarget(object argumentBean)
            {
                this.argumentBean = argumentBean;
                // Metadata is looked up from the object's runtime type, so the constructor needs a
                // non-null object.
                typeInfo = CommandLineArgumentTypeInfoManager.Get(argumentBean.GetType());
            }
            #endregion

            #region Properties
            internal CommandLineArgumentTypeInfo TypeInfo
            {
                get { return typeInfo; }
            }

            internal IList<CommandLineArgumentEntry> Arguments
            {
                get { return arguments; }
            }
            #endregion

            #region Methods

            #region public
            internal void InitializeTarget()
            {
                // Hands the collected entries to the type metadata, which writes member values
                // into the object and validates it.
                typeInfo.InitializeTarget(arguments, this.argumentBean);
            }
            #endregion
            #endregion
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers", Justification = "OK, Simple implementation.")]
        sealed class ArgumentTargetCollection : System.Collections.ObjectModel.Collection<ArgumentTarget>
        {
            internal ArgumentTargetCollection()
            {
            }

            ArgumentTargetCollection(int capacity)
                : base(new List<ArgumentTarget>(capacity))
            {
            }

            #region methods

            /// <summary>
            /// The capacity is sized to the input list, and null objects are left out.
            /// </summary>
            internal static ArgumentTargetCollection CreateFrom(IList<object> argumentBeans)
            {
                ArgumentTargetCollection result = new ArgumentTargetCollection(argumentBeans.Count);

                foreach (object argumentBean in argumentBeans)
                {
                    if (argumentBean != null)
                    {
                        result.Add(new ArgumentTarget(argumentBean));
                    }
                }

                return result;
            }

            internal void InitializeTargets()
            {
                int index;

                for (index = 0; index < Count; index++)
                {
                    this[index].InitializeTarget();
                }
            }

            /// <summary>
            /// Adds the anonymous part to every target whose type has an anonymous member. It
            /// throws when no target accepts it.
            /// </summary>
            internal void RelateArgument(string part)
            {
                CommandLineArgumentEntry argument = null;

                for (int index = 0; index < Count; index++)
                {
                    ArgumentTarget argumentTarget = this[index];

                    if (argumentTarget.TypeInfo.DefinedAnonymous())
                    {
                        // The entry is created on the first match only, so every accepting target
                        // shares the same instance.
                        argumentTarget.Arguments.Add(argument ?? (argument = new CommandLineArgumentEntry(part)));
                    }
                }

                if (argument == null)
                {
                    throw new CommandLineArgumentException(Properties.Resources.CommandLineArgument_UnrecognizedArgument, part);
                }
            }

            /// <summary>
            /// Routes a long option the same way, and throws with the whole original part when no
            /// target defines the name.
            /// </summary>
            internal void RelateArgument(string name, string value, string part)
            {
                CommandLineArgumentEntry argument = null;

                for (int index = 0; index < Count; index++)
                {
                    ArgumentTarget argumentTarget = this[index];

                    if (argumentTarget.TypeInfo.DefinedArgumentName(name))
                    {
                        argumentTarget.Arguments.Add(argument ?? (argument = new CommandLineArgumentEntry(name, false, value)));
                    }
                }

                if (argument == null)
                {
                    throw new CommandLineArgumentException(Properties.Resources.CommandLineArgument_UnrecognizedArgument, part);
                }
            }

            /// <summary>
            /// Only the first target whose type defines the short name builds the entry, so a value
            /// taken from the next part is consumed once. The entry is then shared with the later
            /// targets only when their type is the same type, not with other types that define the
            /// same character. The result tells the caller whether the rest of the part was used.
            /// </summary>
            internal bool RelateArgument(char shortName, string part, int partIndex, IEnumerator<string> partEnumerator)
            {
                for (int index = 0; index < Count; index++)
                {
                    ArgumentTarget argumentTarget = this[index];

                    if (argumentTarget.TypeInfo.DefinedArgumentName(shortName))
                    {
                        bool allUsed;
                        CommandLineArgumentEntry argument = CreateShortArgumentEntry(argumentTarget, shortName, part, partIndex, partEnumerator, out allUsed);
                        argumentTarget.Arguments.Add(argument);

                        Type targetType = argumentTarget.TypeInfo.TargetType;

                        // The outer loop variable is reused here, and the method returns once the
                        // scan ends.
                        while (++index < Count)
                        {
                            argumentTarget = this[index];

                            if (argumentTarget.TypeInfo.TargetType == targetType)
                            {
                                argumentTarget.Arguments.Add(argument);
                            }
                        }

                        return allUsed;
                    }
                }

                // The message names the option as "-" plus the character, for example "-q".
                throw new CommandLineArgumentException(Properties.Resources.CommandLineArgument_UnrecognizedArgument, String.Concat("-", shortName));
            }

            /// <summary>
            /// There are three cases. A flag gets a null value and leaves the rest of the bundle to
            /// be parsed. An option that needs a value takes the remaining characters, so "-n5"
            /// with partIndex 1 gives "5". Otherwise it takes the next part whole.
            /// </summary>
            static CommandLineArgumentEntry CreateShortArgumentEntry(ArgumentTarget argumentTarget, char shortName, string part, int partIndex, IEnumerator<string> partEnumerator, out bool allUsed)
            {
                if (!argumentTarget.TypeInfo.NeedValueForShort(shortName))
                {
                    allUsed = false;
                    return new CommandLineArgumentEntry(shortName.ToString(System.Globalization.CultureInfo.InvariantCulture), true, null);
                }

                if (partIndex + 1 < part.Length)
                {
                    allUsed = true;
                    return new CommandLineArgumentEntry(shortName.ToString(System.Globalization.CultureInfo.InvariantCulture), true, part.Substring(partIndex + 1));
                }

                // The next part is taken whatever it looks like, so "-o --x" gives o the value
                // "--x".
                if (partEnumerator.MoveNext())
                {
                    allUsed = true;
                    return new CommandLineArgumentEntry(shortName.ToString(System.Globalization.CultureInfo.InvariantCulture), true, partEnumerator.Current);
                }

                // Reached when an option needs a value at the end of the last part.
                throw new CommandLineArgumentException(Properties.Resources.CommandLineArgument_ArgumentValueReuired, String.Concat("-", shortName));
            }
            #endregion
        }

        #endregion
    }
}
