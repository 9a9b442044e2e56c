/*
 * Holds the basic parsing options read by CsvReader: trimming of returned values at the start and
 * at the end, and detection of control characters. All three default to false.
 */
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSVの解析設定の情報を格納するためのクラスです。
    /// </summary>
    public class CsvReaderSettings
    {


        //==============================================================
        // private field


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool trimStart;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool trimEnd;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool detectSpecialChars;


        //==============================================================
        // public constructor


        public CsvReaderSettings() { }


        //==============================================================
        // public property


        public bool TrimStart
        {
            // The string reads use these values as they were when the reader was built, but each
            // bean read passes their current values.
            get { return this.trimStart; }
            set { this.trimStart = value; }
        }

        public bool TrimEnd
        {
            get { return this.trimEnd; }
            set { this.trimEnd = value; }
        }

        /// <summary>
        /// Checked on each parsed line, so a change applies from the next ReadLine; a control
        /// character then raises CsvFormatException.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool DetectSpecialChars
        {
            get { return this.detectSpecialChars; }
            set { this.detectSpecialChars = value; }
        }


    } // class CsvReaderSettings


}
