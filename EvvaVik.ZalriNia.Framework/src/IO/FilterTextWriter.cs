/*
 * Base class for writers that pass text on to an inner TextWriter, which derived classes reach
 * through BaseWriter to add their own processing. Format provider, encoding and newline come from
 * the inner writer. Only single characters and character ranges are forwarded directly; the other
 * TextWriter write overloads reach these through TextWriter's own implementations. Disposing also
 * disposes the inner writer unless leaveOpen was given.
 */
using EvvaVik.ZalriNia.Framework.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace EvvaVik.ZalriNia.Framework.IO
{


    /// <summary>
    /// 任意のテキスト出力処理からなるフィルタ テキスト ライターを表します。
    /// </summary>
    public abstract class FilterTextWriter : TextWriter
    {


        //==============================================================
        // private field


        private readonly bool leaveOpen;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TextWriter writer;


        //==============================================================
        // protected constructor


        protected FilterTextWriter(TextWriter writer) : this(writer, false) { }

        /// <summary>
        /// The null test in the base call avoids a NullReferenceException there, so the
        /// ArgumentNullException below can be thrown.
        /// </summary>
        protected FilterTextWriter(TextWriter writer, Boolean leaveOpen) : base(writer == null ? null : writer.FormatProvider)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.writer = writer;
            this.leaveOpen = leaveOpen;
        }


        //==============================================================
        // public override property


        public override IFormatProvider FormatProvider
        {
            get { return this.writer.FormatProvider; }
        }

        public override Encoding Encoding
        {
            get { return this.writer.Encoding; }
        }

        public override string NewLine
        {
            get { return this.writer.NewLine; }
            // Setting the newline changes it on the inner writer.
            set { this.writer.NewLine = value; }
        }


        //==============================================================
        // protected property


        protected TextWriter BaseWriter
        {
            // Null after Dispose.
            get { return this.writer; }
        }


        //==============================================================
        // public override method


        public override void Flush()
        {
            this.writer.Flush();
        }



        public override void Write(Char value)
        {
            this.writer.Write(value);
        }

        public override void Write(Char[] buffer, Int32 index, Int32 count)
        {
            this.writer.Write(buffer, index, count);
        }


        //==============================================================
        // protected override method


        protected override void Dispose(bool disposing)
        {
            try
            {
                // The null test makes a second Dispose skip the inner writer.
                if (disposing && writer != null)
                {
                    try
                    {
                        if (!this.leaveOpen)
                        {
                            this.writer.Dispose();
                        }
                    }
                    finally
                    {
                        // The reference is dropped even when disposing the inner writer throws.
                        this.writer = null;
                    }
                }
            }
            finally
            {
                // Base disposal always runs, whatever happened above.
                base.Dispose(disposing);
            }
        }


    } // class FilterTextWriter


}
