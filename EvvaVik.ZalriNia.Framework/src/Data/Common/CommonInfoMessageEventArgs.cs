/*
 * Wraps a provider's informational or log event arguments behind a common interface of number,
 * message and source. The generic base stores the native arguments and exposes them both strongly
 * typed and, through the explicit interface member, as plain EventArgs. Subclasses decide how each
 * abstract property maps onto the native fields. The SQLite subclass maps the log error code, the
 * log message and a null source.
 */
using System;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    public abstract class CommonInfoMessageEventArgs<T> : EventArgs, ICommonInfoMessageEventArgs where T : EventArgs
    {
        #region Private Fields

        /// <summary>
        /// This field holds the native arguments exactly as passed to the constructor and is never
        /// reassigned. The attribute hides it from debugger views, since the property below shows
        /// the same value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T eventArgs;

        #endregion Private Fields


        #region Constructors and Destructors

        protected CommonInfoMessageEventArgs(T eventArgs)
        {
            this.eventArgs = eventArgs;
        }

        #endregion Constructors and Destructors


        #region Public Properties

        /// <summary>
        /// Each subclass maps its provider's code onto this number. The DebuggerStepThrough on the
        /// getter makes the debugger step over implementations rather than into them.
        /// </summary>
        public abstract int Number
        {
            [DebuggerStepThrough]
            get;
        }

        public abstract string Message
        {
            [DebuggerStepThrough]
            get;
        }

        public abstract string Source
        {
            [DebuggerStepThrough]
            get;
        }

        public virtual T NativeInfoMessageEventArgs
        {
            [DebuggerStepThrough]
            get
            {
                return (eventArgs);
            }
        }

        #endregion Public Properties


        #region ICommonInfoMessageEventArgs Members

        /// <summary>
        /// Interface callers see only EventArgs. This routes through the virtual typed property, so
        /// an override of that property also changes what the interface returns.
        /// </summary>
        EventArgs ICommonInfoMessageEventArgs.NativeInfoMessageEventArgs
        {
            [DebuggerStepThrough]
            get
            {
                return (NativeInfoMessageEventArgs);
            }
        }

        #endregion ICommonInfoMessageEventArgs Members
    }
}

namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    public class SQLiteInfoMessageEventArgs : CommonInfoMessageEventArgs<global::System.Data.SQLite.LogEventArgs>
    {
        #region Constructors and Destructors

        internal SQLiteInfoMessageEventArgs(global::System.Data.SQLite.LogEventArgs eventArgs)
            : base(eventArgs)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Convert.ToInt32 returns 0 when the code object is null. It throws when the object cannot
        /// be converted to an integer.
        /// </summary>
        public override int Number
        {
            get
            {
                // The provider's error code, an object holding a number or an SQLiteErrorCode, is
                // reported as the message number.
                return Convert.ToInt32(NativeInfoMessageEventArgs.ErrorCode, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public override string Message
        {
            get
            {
                return NativeInfoMessageEventArgs.Message;
            }
        }

        public override string Source
        {
            get
            {
                // The SQLite log event carries no source, so callers of the common interface
                // always get null here.
                return null;
            }
        }

        #endregion
    }
}
