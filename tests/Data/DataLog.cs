namespace EvvaVik.ZalriNia.Framework.Tests.Data
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Keeps what the data logger writes (app.config names it as the listener of its trace source).
    /// </summary>
    public class DataLog : TraceListener
    {
        private static readonly List<string> Lines = new List<string>();

        /// <summary>Returns the lines written since the last call and forgets them.</summary>
        public static string Take()
        {
            lock (Lines)
            {
                string text = string.Join("\n", Lines);
                Lines.Clear();
                return text;
            }
        }

        public override void Write(string message)
        {
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            lock (Lines)
            {
                Lines.Add(message);
            }
        }
    }
}
