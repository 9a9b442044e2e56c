using System;
using System.IO;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>Implements `System.IO.Stream' that ignores close exceptions.</summary>
    internal class CloseExceptionIgnorableStream : FilterStream
    {
        internal CloseExceptionIgnorableStream(Stream stream)
            : base(stream)
        {
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Any failure while closing or flushing the wrapped stream is swallowed, so
                // disposal never throws to the caller.
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
        }
    } // End of `CloseExceptionIgnorableStream' class
} // End of `Framework.IO' namespace
