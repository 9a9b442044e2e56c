using System;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>Implements `System.IO.TextWriter' that ignores close exceptions.</summary>
    internal class CloseExceptionIgnorableTextWriter : FilterTextWriter
    {
        internal CloseExceptionIgnorableTextWriter(TextWriter writer)
            : base(writer)
        {
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Exceptions raised while flushing or closing the wrapped writer are dropped, so a
                // using block always ends normally.
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
        }
    } // End of `CloseExceptionIgnorableTextWriter' class
} // End of `Framework.IO' namespace
