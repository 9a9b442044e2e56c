/*
 * Keeps a list of beans whose change state covers both membership and each member's own edits.
 * AcceptChanges stores the current items as an array and accepts each one, and IsChanged compares
 * the present contents with that array before asking the items. Before the first AcceptChanges the
 * stored array is null, so the list reports changed.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;

    using System.ComponentModel;
    using System.Collections.Generic;

    using EvvaVik.ZalriNia.Framework.Collection;
    using System.Diagnostics;

    [DebuggerDisplay("Count = {Count}")]
    public class MarkedBeanList<T> : List<T>, IChangeTracking where T : MarkedBean
    {
        private T[] snapshot = null;

        public MarkedBeanList()
        {
            // NOP
        }

        public MarkedBeanList(IEnumerable<T> collection)
            : base(collection)
        {
            // NOP
        }

        public MarkedBeanList(int capacity)
            : base(capacity)
        {
            // NOP
        }

        public virtual bool IsChanged
        {
            get
            {
                // A length difference decides the result without building or comparing arrays;
                // otherwise CollectionUtility.Equals compares the contents.
                if (this.snapshot == null || this.snapshot.Length != this.Count || CollectionUtility.Equals(this.snapshot, this.ToArray()) == false)
                {
                    return true;
                }

                foreach (T item in this)
                {
                    if (item.IsChanged == true)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public virtual void AcceptChanges()
        {
            this.snapshot = this.ToArray();
            foreach (T item in this.snapshot)
            {
                item.AcceptChanges();
            }
        }

        /// <summary>
        /// Drops the stored array, so IsChanged returns true until the next AcceptChanges.
        /// </summary>
        protected virtual void SetChanged()
        {
            this.snapshot = null;
        }
    }
}
