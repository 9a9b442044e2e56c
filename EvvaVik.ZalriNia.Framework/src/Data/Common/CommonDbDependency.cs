/*
 * Supplies a change-dependency type whose members all throw NotSupportedException, with a SQLite
 * subclass that adds nothing. A provider that can track changes must override the typed members.
 * The interface path only checks the command's type and then forwards, so one override covers both
 * entry points.
 */
using System;
using EvvaVik.ZalriNia.Framework.Data.Common;

namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    public class CommonDbDependency<TCommand> : ICommonDbDependency where TCommand : class, ICommonDbCommand
    {
        #region Constructors and Destructors

        protected CommonDbDependency()
        {
        }

        #endregion

        #region ICommonDbDependency Members

        /// <summary>
        /// Subscribing or unsubscribing throws here, so a caller cannot attach a handler at all
        /// unless a subclass overrides both accessors.
        /// </summary>
        public virtual event OnChangeEventHandler OnChange
        {
            add
            {
                throw new NotSupportedException();
            }

            remove
            {
                throw new NotSupportedException();
            }
        }

        public virtual string Id
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public virtual bool HasChanges
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is the one method to override for command tracking. The explicit interface member
        /// below funnels into it after the type check.
        /// </summary>
        public virtual void AddCommandDependency(TCommand command)
        {
            throw new NotSupportedException();
        }

        void ICommonDbDependency.AddCommandDependency(ICommonDbCommand command)
        {
            // The loosely typed command passes through Utility.EnsureArgumentType for TCommand
            // before it reaches the virtual overload. "command" is the parameter name passed to
            // that helper.
            AddCommandDependency(Utility.EnsureArgumentType<TCommand>(command, "command"));
        }

        #endregion
    }
}

namespace EvvaVik.ZalriNia.Framework.Data.SQLite
{
    public class SQLiteDependency : CommonDbDependency<SQLiteCommand>
    {
        #region Constructors and Destructors

        /// <summary>
        /// The constructor is internal, so only this assembly can create it. Every inherited member
        /// still throws NotSupportedException for SQLite.
        /// </summary>
        internal SQLiteDependency()
        {
        }

        #endregion
    }
}
