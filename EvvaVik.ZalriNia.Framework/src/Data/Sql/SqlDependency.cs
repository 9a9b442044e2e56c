/*
 * Adapts SqlClient's query notification to the framework's dependency contract: the constructor
 * builds the native dependency on the wrapped command's native command and subscribes to it, Id,
 * HasChanges and AddCommandDependency pass straight through, and each native notification is
 * re-raised as OnChange with the enumerations cast across.
 */
using System.Data.SqlClient;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Sql
{
    /// <summary>
    /// SQL Server change notification over <see cref="System.Data.SqlClient.SqlDependency"/>.
    /// </summary>
    public sealed class SqlDependency : CommonDbDependency<SqlCommand>
    {
        private readonly System.Data.SqlClient.SqlDependency dependency;

        internal SqlDependency(SqlCommand command, string options, int timeout)
        {
            this.dependency = new System.Data.SqlClient.SqlDependency(command.NativeDbCommand, options, timeout);
            this.dependency.OnChange += this.NativeOnChange;
        }

        public override event OnChangeEventHandler OnChange;

        public override string Id
        {
            get { return this.dependency.Id; }
        }

        public override bool HasChanges
        {
            get { return this.dependency.HasChanges; }
        }

        public override void AddCommandDependency(SqlCommand command)
        {
            this.dependency.AddCommandDependency(command.NativeDbCommand);
        }

        private void NativeOnChange(object sender, SqlNotificationEventArgs e)
        {
            // The framework's enumerations carry the same numbers as SqlClient's.
            OnChangeEventHandler handler = this.OnChange;
            // With no subscriber the notification is dropped; the local copy keeps the check and
            // the call on one delegate, even if OnChange is unsubscribed in between.
            if (handler != null)
            {
                handler(this, new DbNotificationEventArgs((DbNotificationType)e.Type, (DbNotificationInfo)e.Info, (DbNotificationSource)e.Source));
            }
        }
    }
}
