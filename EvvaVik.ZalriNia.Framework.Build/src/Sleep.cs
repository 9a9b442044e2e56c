namespace EvvaVik.ZalriNia.Framework.Build {

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// Suspend the thread for a certain time.
    /// </summary>
    public class Sleep : Task {

        /// <summary>
        /// Gets the sleep time in milliseconds.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int timeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sleep" /> class.
        /// </summary>
        public Sleep() {
        }

        /// <summary>
        /// Gets or sets the sleep time in milliseconds.
        /// </summary>
        [Required]
        [TypeConverter(typeof(TimeSpanConverter))]
        public int Timeout {
            get { return this.timeout; }
            // Negative values are refused here, at assignment time, so MSBuild reports a bad
            // parameter before Execute runs. Thread.Sleep would also read -1 as an infinite wait.
            set {
                if (value < 0) {
                    throw new ArgumentOutOfRangeException("value", value, Properties.Resources.ArgumentOutOfRange_NeedNonNegNum);
                }
                this.timeout = value;
            }
        }

        /// <summary>
        /// Suspend the thread for a certain time.
        /// </summary>
        /// <returns>
        /// <see langword="True" /> if the task successfully executed, otherwise <see langword="false" />.
        /// </returns>
        public override bool Execute() {
            // This blocks the MSBuild node thread. A zero timeout only gives up the rest of the
            // time slice.
            Thread.Sleep(timeout);
            return true;
        }
    }
}
