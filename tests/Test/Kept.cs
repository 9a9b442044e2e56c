namespace EvvaVik.ZalriNia.Framework.Tests.Test
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// Keeps what it is sent, by listener name (app.config shares one as "test.kept" and gives
    /// the data logger's source one as "dataLog").
    /// </summary>
    public class Kept : TraceListener
    {
        private static readonly Dictionary<string, StringBuilder> Texts = new Dictionary<string, StringBuilder>();

        public Kept()
        {
        }

        public Kept(string name)
            : base(name)
        {
        }

        /// <summary>Returns what the listener of this name was sent since the last call.</summary>
        public static string Take(string name)
        {
            lock (Texts)
            {
                StringBuilder text;
                if (!Texts.TryGetValue(name, out text))
                    return null;
                Texts.Remove(name);
                return text.ToString();
            }
        }

        public override void Write(string message)
        {
            lock (Texts)
            {
                StringBuilder text;
                if (!Texts.TryGetValue(Name, out text))
                    Texts.Add(Name, text = new StringBuilder());
                text.Append(message);
            }
        }

        public override void WriteLine(string message)
        {
            Write(message + "\n");
        }
    }
}
