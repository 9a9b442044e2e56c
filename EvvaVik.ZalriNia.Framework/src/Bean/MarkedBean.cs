/*
 * Tracks whether a bean has been edited since its last accepted state, both through its own fields
 * and through change-tracking objects stored in them. Derived property setters pass each new value
 * and a ref to the backing field to a SetValue overload. Every overload boxes both values into
 * CompareValue. On a difference, CompareValue sets the changed flag and moves tracking
 * registration from the old value to the new one, and the overload then writes the field.
 * IsChanged combines the flag with the registered children, and AcceptChanges clears the flag and
 * passes down to each child.
 */
namespace EvvaVik.ZalriNia.Framework.Bean
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public abstract class MarkedBean : BeanBase, IChangeTracking
    {
        /// <summary>
        /// Records only edits made through this bean's own SetValue calls. Changes inside
        /// registered children are found by IsChanged scanning them, not by this flag.
        /// </summary>
        private bool isChanged = false;
        /// <summary>
        /// Children whose state counts toward IsChanged and which receive AcceptChanges. The list
        /// stays null until CompareValue first replaces or stores an IChangeTracking value, and the
        /// read paths test for null directly, so querying never allocates it. The same object
        /// assigned to two fields is added twice, and each replacement removes one occurrence.
        /// </summary>
        private IList<IChangeTracking> changeTrackingItems;

        protected MarkedBean()
        {
            // NOP
        }

        /// <summary>
        /// Returns true at the first sign of change: the own flag first, then each registered child
        /// in insertion order. A child that is itself a MarkedBean or MarkedBeanList runs the same
        /// check, so an edit anywhere below surfaces here without the child notifying its parent.
        /// </summary>
        public virtual bool IsChanged
        {
            get
            {
                if (this.isChanged == true)
                {
                    return true;
                }
                if (this.changeTrackingItems != null)
                {
                    foreach (IChangeTracking item in this.changeTrackingItems)
                    {
                        if (item.IsChanged == true)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Creates the list on first use; only CompareValue goes through here, when it has a
        /// tracking value to add or remove.
        /// </summary>
        private IList<IChangeTracking> ChangeTrackingItems
        {
            get { return (this.changeTrackingItems ?? (this.changeTrackingItems = new List<IChangeTracking>())); }
        }

        /// <summary>
        /// Sets a new baseline for this bean and everything registered below it. Children stay
        /// registered, so later edits to them make IsChanged true again. The flag is cleared before
        /// the cascade, and a child that throws stops the loop with the remaining children still
        /// unaccepted.
        /// </summary>
        public virtual void AcceptChanges()
        {
            this.isChanged = false;

            if (this.changeTrackingItems != null)
            {
                foreach (IChangeTracking item in this.changeTrackingItems)
                {
                    item.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Invoked by CompareValue for each assignment that differs from the stored value. An
        /// override that skips the base call leaves the flag false, so IsChanged would then report
        /// only changes in registered children.
        /// </summary>
        protected virtual void SetChanged()
        {
            this.isChanged = true;
        }

        /// <summary>
        /// Every overload follows this shape: write the field only when CompareValue reports a
        /// difference. Example: with the field at true, SetValue(true, ref field) boxes two
        /// separate objects, so ReferenceEquals fails but Equals succeeds; nothing is written and
        /// the flag stays as it was. SetValue(false, ref field) fails Equals, sets the flag and
        /// stores false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(bool source, ref bool destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// For the nullable overloads, an empty value boxes to a null reference. Two empty values
        /// pass the ReferenceEquals test as equal, while an empty value against a set one, either
        /// way round, counts as a change.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(bool? source, ref bool? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(byte source, ref byte destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(sbyte source, ref sbyte destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(sbyte? source, ref sbyte? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(sbyte[] source, ref sbyte[] destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(byte? source, ref byte? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Arrays are compared by reference, since array Equals is reference equality. A new array
        /// with the same contents counts as a change, while editing the stored array in place and
        /// passing it back counts as none. The same holds for the sbyte[] and char[] overloads.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(byte[] source, ref byte[] destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(short source, ref short destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(short? source, ref short? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(ushort source, ref ushort destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(ushort? source, ref ushort? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(int source, ref int destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(int? source, ref int? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(uint source, ref uint destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(uint? source, ref uint? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(long source, ref long destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(long? source, ref long? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(ulong source, ref ulong destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [CLSCompliant(false)]
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(ulong? source, ref ulong? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Single.Equals treats NaN as equal to NaN and 0.0f as equal to -0.0f. Assigning NaN over
        /// NaN, or a negative zero over zero, therefore leaves the field and the flag untouched;
        /// the double overloads behave the same way.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(float source, ref float destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(float? source, ref float? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(double source, ref double destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(double? source, ref double? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Decimal equality ignores scale: with the field at 1.0m, SetValue(1.00m, ref field) finds
        /// the values equal, so the field keeps 1.0m and its scale.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(decimal source, ref decimal destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(decimal? source, ref decimal? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(char source, ref char destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(char? source, ref char? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(char[] source, ref char[] destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Strings compare by ordinal content; null and an empty string differ, so replacing one
        /// with the other marks the bean changed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(string source, ref string destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// DateTime equality compares ticks only, so a value with the same ticks but a different
        /// Kind counts as unchanged and the field keeps its old Kind.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(DateTime source, ref DateTime destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(DateTime? source, ref DateTime? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(TimeSpan source, ref TimeSpan destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(TimeSpan? source, ref TimeSpan? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(Guid source, ref Guid destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue(Guid? source, ref Guid? destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Uses T's Equals override, or reference identity for a class without one. Of all the
        /// overloads, only this one can receive an IChangeTracking value, so assigning a nested
        /// bean or a MarkedBeanList through it is what registers that object as a child.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", Justification = "OK.")]
        protected virtual void SetValue<T>(T source, ref T destination)
        {
            if (this.CompareValue(source, destination) == false)
            {
                destination = source;
            }
        }

        /// <summary>
        /// Returns true when the values are equal and the field must stay, and false when it must
        /// be written. A false result has already done the bookkeeping: the flag is set and the
        /// child list is updated. Example: replacing a field holding tracked list A with list B
        /// unregisters A, so later edits to A no longer mark this bean, and registers B.
        /// </summary>
        private bool CompareValue(object source, object destination)
        {
            // Catches the same reference and two nulls without calling Equals, which could not be
            // called on null.
            if (Object.ReferenceEquals(source, destination) == true)
            {
                return true;
            }

            // The null tests come before Equals, so Equals is called only on a non-null source; a
            // single null side is always a change.
            if (source == null || destination == null || source.Equals(destination) == false)
            {
                this.SetChanged();

                IChangeTracking item;
                // The old value is unregistered before the new one is added, so an outgoing child
                // stops counting toward IsChanged.
                if ((item = (destination as IChangeTracking)) != null)
                {
                    this.ChangeTrackingItems.Remove(item);
                }
                // The incoming child counts from now on; if it already reports changes, this bean
                // is marked changed anyway by the flag set above.
                if ((item = (source as IChangeTracking)) != null)
                {
                    this.ChangeTrackingItems.Add(item);
                }
                return false;
            }

            return true;
        }
    }
}
