/*
 * Listener that forwards each write to an inner listener and puts this wrapper's indentation at
 * the start of every line.
 */
#region Using Directive

using System;
using System.Diagnostics;

#endregion

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    internal class WrappedTraceListener : TraceListener
    {
        private readonly TraceListener listener;

        public WrappedTraceListener(TraceListener listener)
        {
            if (listener == null)
                throw new ArgumentNullException("listener");

            this.listener = listener;
            // Reuses the inner listener's output options, because events arrive at the wrapper.
            this.TraceOutputOptions = listener.TraceOutputOptions;
        }

        public override void Write(string message)
        {
            if (NeedIndent)
            {
                WriteIndent();
            }

            listener.Write(message);
        }

        public override void WriteLine(string message)
        {
            if (NeedIndent)
            {
                WriteIndent();
            }

            listener.WriteLine(message);
            // The next write begins a new line and gets indented again. WriteIndent clears this
            // flag.
            NeedIndent = true;
        }
    }
}
