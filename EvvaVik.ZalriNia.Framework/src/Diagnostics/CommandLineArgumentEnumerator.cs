using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// Splits a raw command line into arguments by the Windows rules: spaces and tabs separate
    /// arguments outside double quotes; 2n backslashes before a quote give n backslashes and the
    /// quote opens or closes quoting, 2n+1 give n backslashes and a literal quote; other
    /// backslashes are kept; "" inside quotes is a literal quote.
    /// </summary>
    internal sealed class CommandLineArgumentEnumerator : IEnumerator<string>
    {
        private readonly IList<string> arguments;
        private int index = -1;

        /// <summary>
        /// Its callers, the Parse methods, have already rejected a null command line.
        /// </summary>
        internal CommandLineArgumentEnumerator(string commandLine)
        {
            this.arguments = Split(commandLine);
        }

        public string Current
        {
            get { return this.arguments[this.index]; }
        }

        object IEnumerator.Current
        {
            get { return this.Current; }
        }

        public bool MoveNext()
        {
            if (this.index < this.arguments.Count)
            {
                this.index++;
            }

            return this.index < this.arguments.Count;
        }

        public void Reset()
        {
            this.index = -1;
        }

        public void Dispose()
        {
        }

        private static IList<string> Split(string commandLine)
        {
            var result = new List<string>();
            var builder = new StringBuilder();
            var inArgument = false;
            var quoted = false;
            var i = 0;
            while (i < commandLine.Length)
            {
                var ch = commandLine[i];
                if (!quoted && (ch == ' ' || ch == '\t'))
                {
                    if (inArgument)
                    {
                        result.Add(builder.ToString());
                        builder.Length = 0;
                        inArgument = false;
                    }

                    i++;
                    continue;
                }

                inArgument = true;
                if (ch == '\\')
                {
                    var count = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        count++;
                        i++;
                    }

                    if (i < commandLine.Length && commandLine[i] == '"')
                    {
                        builder.Append('\\', count / 2);
                        if (count % 2 == 1)
                        {
                            builder.Append('"');
                            i++;
                        }
                    }
                    else
                    {
                        builder.Append('\\', count);
                    }

                    continue;
                }

                if (ch == '"')
                {
                    if (quoted && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
                    {
                        builder.Append('"');
                        i += 2;
                        continue;
                    }

                    quoted = !quoted;
                    i++;
                    continue;
                }

                builder.Append(ch);
                i++;
            }

            if (inArgument)
            {
                result.Add(builder.ToString());
            }

            return result;
        }
    }
}
