/*
 * Extends the base CSV settings with an error event and with the options used to match header
 * labels to bean members. CsvBeanReader reads the label evaluator, the header evaluator and the
 * multi-column label dictionary on each header read. It reads the error delegate only once, in its
 * constructor, through GetErrorEventHandler, so handlers must be attached before the reader is
 * created. The event accessors update the delegate without locks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Csv
{
    /// <summary>
    /// CSVの解析設定の情報を格納するためのクラスです。
    /// </summary>
    public class CsvBeanReaderSettings : CsvReaderSettings
    {


        //==============================================================
        // private field


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvColumnLabelEvaluator columnLabelEvaluator;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CsvHeaderEvaluator headerEvaluator;

        /// <summary>
        /// Passed unchanged to the bean metadata when labels are matched.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IDictionary<string, IList<string>> multiColumnLabelsDictionary;

        private CsvErrorEventHandler errorEventHandler;


        //==============================================================
        // public constructor


        public CsvBeanReaderSettings() { }


        //==============================================================
        // public event


        public event CsvErrorEventHandler ErrorEventHandler
        {
            // Compare-and-swap loop: it builds a new combined delegate from the value it read and
            // installs it only if the field still holds that value. Otherwise another thread
            // changed the field, and the loop retries with the newer value.
            add
            {
                CsvErrorEventHandler prevEventHandler;
                CsvErrorEventHandler currEventHandler = errorEventHandler;
                do
                {
                    prevEventHandler = currEventHandler;
                    // Combining with a null field yields the new handler alone.
                    var newEventHandler = (CsvErrorEventHandler)Delegate.Combine(prevEventHandler, value);
                    currEventHandler = Interlocked.CompareExchange(ref errorEventHandler, newEventHandler, prevEventHandler);
                } while ((Object)currEventHandler != (Object)prevEventHandler); // reference equals.
            }
            // Same retry loop as add. Delegate.Remove drops the last occurrence of the handler,
            // and removing the only handler leaves null.
            remove
            {
                CsvErrorEventHandler prevEventHandler;
                CsvErrorEventHandler currEventHandler = errorEventHandler;
                do
                {
                    prevEventHandler = currEventHandler;
                    var newEventHandler = (CsvErrorEventHandler)Delegate.Remove(prevEventHandler, value);
                    currEventHandler = Interlocked.CompareExchange(ref errorEventHandler, newEventHandler, prevEventHandler);
                } while ((Object)currEventHandler != (Object)prevEventHandler); // reference equals.
            }
        }


        //==============================================================
        // public property


        public CsvColumnLabelEvaluator ColumnLabelEvaluator
        {
            // When null, CsvReader compares the trimmed label with each candidate using ordinal,
            // case-insensitive equality.
            get { return this.columnLabelEvaluator; }
            set { this.columnLabelEvaluator = value; }
        }

        public CsvHeaderEvaluator HeaderEvaluator
        {
            // When null, any header with at least one matching label is accepted.
            get { return this.headerEvaluator; }
            set { this.headerEvaluator = value; }
        }

        public IDictionary<string, IList<string>> MultiColumnLabelsDictionary
        {
            get { return this.multiColumnLabelsDictionary; }
            set { this.multiColumnLabelsDictionary = value; }
        }


        //==============================================================
        // internal method


        internal CsvErrorEventHandler GetErrorEventHandler()
        {
            // Returns the combined delegate at the time of the call, or null.
            return this.errorEventHandler;
        }


    } // class CsvBeanReaderSettings


}
