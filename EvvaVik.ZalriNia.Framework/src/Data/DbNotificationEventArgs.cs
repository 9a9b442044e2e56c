/*
 * Immutable event data for a database change notification: the constructor stores the
 * notification's type, info and source once, and read-only properties hand them to the handlers of
 * a dependency's change event.
 */
namespace EvvaVik.ZalriNia.Framework.Data
{
    using System;

    /// <summary>
    /// Carries a change notification of a <see cref="ICommonDbDependency"/>.
    /// </summary>
    public class DbNotificationEventArgs : EventArgs
    {
        private readonly DbNotificationType type;

        private readonly DbNotificationInfo info;

        private readonly DbNotificationSource source;

        /// <summary>
        /// No value is checked; each is stored as given.
        /// </summary>
        public DbNotificationEventArgs(DbNotificationType type, DbNotificationInfo info, DbNotificationSource source)
        {
            this.type = type;
            this.info = info;
            this.source = source;
        }

        public DbNotificationType Type
        {
            get { return this.type; }
        }

        public DbNotificationInfo Info
        {
            get { return this.info; }
        }

        public DbNotificationSource Source
        {
            get { return this.source; }
        }
    }
}
