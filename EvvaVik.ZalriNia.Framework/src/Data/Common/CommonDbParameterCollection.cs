namespace EvvaVik.ZalriNia.Framework.Data.Common
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    using Properties;

    #endregion

    /// <summary>
    /// Represents a collection of parameters relevant to a <see cref="CommonDbCommand"/>
    /// as well as their respective mappings to columns in a <see cref="DataSet"/>.
    /// </summary>
    /// <typeparam name="T">
    /// The exact type of the object being wrapped.
    /// </typeparam>
    /// <typeparam name="TProvider">
    /// Derived from <see cref="CommonDbProvider"/>.
    /// </typeparam>
    /// <typeparam name="TParameter">
    /// Derived from <see cref="CommonDbParameter&lt;TNative&gt;"/>.
    /// </typeparam>

    [DebuggerDisplay("Count = {Count}")]
    [SuppressMessage(
        "Microsoft.Design", "CA1005:AvoidExcessiveParametersOnGenericTypes",
        Justification = "OK, Needs.")]
    public abstract class CommonDbParameterCollection<T, TProvider, TParameter> : MarshalByRefObject, ICommonDbParameterCollection
        where T : class, IDataParameterCollection
        where TProvider : class, ICommonDbProvider
        where TParameter : class, ICommonDbParameter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbParameterCollection&lt;T, TProvider, TParameter&gt;"/>
        /// class with the specified <see cref="CommonDbProvider"/> and
        /// <see cref="IDataParameterCollection"/>.
        /// </summary>

        protected CommonDbParameterCollection(TProvider provider, T collection)
        {
            // The wrapper keeps its own list of TParameter objects alongside the native
            // collection; both must always hold the same items in the same order, since indexes
            // are used on both interchangeably.
            this.provider = provider;
            this.collection = collection;
            // One delegate instance is stored so the very same handler can be detached from a
            // parameter later; a fresh method-group delegate per call would also work for removal
            // only because delegates compare by target and method.
            this.parameterChangedHandler = this.ParameterChangedHandler;
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a <see cref="CommonDbParameter"/> has been changed.
        /// </summary>

        public event EventHandler<CommandParameterEventArgs> ParameterChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the <typeparamref name="T"/> that this is wrapping.
        /// </summary>

        public virtual T NativeDataParameterCollection
        {
            get
            {
                return this.collection;
            }
        }

        /// <summary>
        /// Gets the number of <see cref="CommonDbParameter"/> objects in the collection.
        /// </summary>
        /// <returns>
        /// The number of <see cref="CommonDbParameter"/> objects in the collection.
        /// </returns>

        public virtual Int32 Count
        {
            get
            {
                // Count comes from the native collection, not the wrapper list; the two agree only
                // while every change goes through this class.
                return this.collection.Count;
            }
        }

        /// <summary>
        /// Gets the native object of <see cref="IDataParameterCollection"/>.
        /// </summary>

        IDataParameterCollection ICommonDbParameterCollection.NativeDataParameterCollection
        {
            get
            {
                return this.NativeDataParameterCollection;
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the collection.
        /// </summary>

        Int32 ICollection<ICommonDbParameter>.Count
        {
            get
            {
                return this.Count;
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        Boolean ICollection<ICommonDbParameter>.IsReadOnly
        {
            get
            {
                // Always writable from the generic interface, while the non-generic IList flags
                // below report whatever the native collection says.
                return false;
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        Boolean IList.IsFixedSize
        {
            get
            {
                return this.collection.IsFixedSize;
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        Boolean IList.IsReadOnly
        {
            get
            {
                return this.collection.IsReadOnly;
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        Boolean ICollection.IsSynchronized
        {
            get
            {
                return this.collection.IsSynchronized;
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes",
            Justification = "OK, Not supported.")]
        Object ICollection.SyncRoot
        {
            get
            {
                // Lazily created once; CompareExchange makes concurrent first callers agree on a
                // single object, the loser's object being discarded.
                if (this.syncRoot == null)
                {
                    Interlocked.CompareExchange(ref this.syncRoot, new Object(), null);
                }

                return this.syncRoot;
            }
        }

        /// <summary>
        /// Gets the <see cref="CommonDbProvider"/> to the <see cref="CommonDbParameterCollection"/>.
        /// </summary>
        /// <returns>
        /// The <see cref="CommonDbProvider"/> to the <see cref="CommonDbParameterCollection"/>.
        /// </returns>

        protected virtual TProvider Provider
        {
            get
            {
                return this.provider;
            }
        }

        /// <summary>
        /// Gets the <see cref="CommonDbParameter"/> at the specified index in the collection
        /// through <paramref name="index"/>.
        /// </summary>
        /// <param name="index">Index number.</param>

        public virtual TParameter this[Int32 index]
        {
            get
            {
                // Indexed reads come from the wrapper list, so the wrapper objects and their
                // events are returned, not the native parameters.
                return this.list[index];
            }
            set
            {
                // Both lists are replaced at the same index; the old parameter is reported removed
                // and the new one added, so the change handlers move with them.
                TParameter item = this.list[index];
                ((IList)this.collection)[index] = value.NativeDbDataParameter;
                this.list[index] = value;
                this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterRemoved, item));
                this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterAdded, value));
            }
        }

        /// <summary>
        /// Gets the <see cref="CommonDbParameter"/> at the specified index in the collection
        /// through <paramref name="parameterName"/>.
        /// </summary>
        /// <param name="parameterName">The name of a parameter.</param>

        public virtual TParameter this[String parameterName]
        {
            get
            {
                Int32 index = this.IndexOf(parameterName);

                // A missing name yields null rather than throwing, unlike RemoveAt(String).
                if (index == -1)
                {
                    return null;
                }

                return this.list[index];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // The key must equal the parameter's own bare name, so the collection can never
                // hold a parameter under a different name than it reports.
                if (parameterName != value.ParameterName)
                {
                    throw new ArgumentException(
                        Utility.Format(
                            Resources.Argument_CommonDbParameterCollection_InvalidParameterName,
                            parameterName, value.ParameterName),
                        "value");
                }

                Int32 index = this.IndexOf(parameterName);

                if (index != -1)
                {
                    // Replaces the parameter of that name in place.
                    this[index] = value;
                    return;
                }

                // With no existing match the setter adds instead of replacing, so assigning by
                // name never creates a duplicate name.
                this.Add(value);
            }
        }

        ICommonDbParameter ICommonDbParameterCollection.this[Int32 index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // The type check happens before delegating, so a parameter of the wrong engine
                // raises an argument error rather than reaching the native collection.
                this[index] = Utility.EnsureArgumentType<TParameter>(value, "value");
            }
        }

        ICommonDbParameter ICommonDbParameterCollection.this[String parameterName]
        {
            get
            {
                return this[parameterName];
            }
            set
            {
                this[parameterName] = Utility.EnsureArgumentType<TParameter>(value, "value");
            }
        }

        Object IDataParameterCollection.this[String parameterName]
        {
            get
            {
                return this[parameterName];
            }
            set
            {
                this[parameterName] = Utility.EnsureArgumentType<TParameter>(value, "value");
            }
        }

        ICommonDbParameter IList<ICommonDbParameter>.this[Int32 index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = Utility.EnsureArgumentType<TParameter>(value, "value");
            }
        }

        Object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = Utility.EnsureArgumentType<TParameter>(value, "value");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the elements of the CommonDbParameterCollection to an Array, starting
        /// at a particular Array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements copied
        /// from <see cref="CommonDbParameterCollection{T,TProvider,TParameter}"/>.
        /// The Array must have zero-based indexing.
        /// </param>
        /// <param name="index">
        /// The zero-based index in array at which copying begins.
        /// </param>

        public void CopyTo(TParameter[] array, Int32 index)
        {
            this.list.CopyTo(array, index);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A IDataParameterEnumerator that can be used to iterate through the
        /// <see cref="CommonDbParameterCollection{T,TProvider,TParameter}"/>.
        /// </returns>

        public IEnumerator<TParameter> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the <see cref="CommonDbParameterCollection"/>,
        /// parameter name, its <see cref="DbType"/> and optionally, the size.
        /// </summary>
        /// <param name="parameter">The CommonDbParameter to add to the collection.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(TParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // The native collection is updated first; if it rejects the parameter, the wrapper
            // list is left unchanged and no event fires.
            this.collection.Add(parameter.NativeDbDataParameter);

            this.list.Add(parameter);
            // Raising ParameterAdded also subscribes this collection to the parameter's own change
            // events, so later value changes are re-raised here.
            this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterAdded, parameter));
            return parameter;
        }

        /// <summary>
        /// Adds a parameter to the <see cref="CommonDbParameterCollection"/> with the
        /// parameter name and the value of the new CommonDbParameter object.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="value">The <see cref="Object"/> to use as the value of the parameter.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, Object value)
        {
            // Only the value is applied; every other setting keeps the default of the newly
            // created parameter, and isNullable is passed as null so it is left untouched.
            return this.Add(parameterName, null, null, null, null, null, null, false, null, null, true, value);
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the
        /// <see cref="CommonDbParameterCollection"/>, parameter name and its <see cref="DbType"/>.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, DbType dbType)
        {
            // setValue is false, so the parameter keeps its default value instead of being forced
            // to DBNull.Value.
            return this.Add(parameterName, dbType, null, null, null, null, null, false, null, null, false, null);
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the
        /// <see cref="CommonDbParameterCollection"/>, parameter name and its <see cref="DbType"/>
        /// with the size.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">Parameter Size.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, DbType dbType, Int32 size)
        {
            return this.Add(parameterName, dbType, size, null, null, null, null, false, null, null, false, null);
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the <see cref="CommonDbParameterCollection"/>,
        /// parameter name and its <see cref="DbType"/> with the size and the source column name.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">Parameter Size.</param>
        /// <param name="sourceColumn">The name of the source column.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, DbType dbType, Int32 size, String sourceColumn)
        {
            // setSourceColumn is true here, so the given source column is applied even when it is
            // null.
            return this.Add(parameterName, dbType, size, null, null, null, null, true, sourceColumn, null, false, null);
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the <see cref="CommonDbParameterCollection"/>,
        /// parameter name and its <see cref="DbType"/> with the size.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">Parameter Size.</param>
        /// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
        /// <param name="isNullable">A Boolean where true indicates that the value is nullable.</param>
        /// <param name="precision">The total number of characters.</param>
        /// <param name="scale">The number of decimal places.</param>
        /// <param name="sourceColumn">The name of the source column.</param>
        /// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
        /// <param name="value">An <see cref="Object"/> that is the value of the CommonDbParameter.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, DbType dbType, Int32 size, ParameterDirection direction, Boolean isNullable,
            Byte precision, Byte scale, String sourceColumn, DataRowVersion sourceVersion, Object value)
        {
            // Both flags are true, so sourceColumn and value are always applied, even when null; a
            // null value becomes DBNull.Value.
            return this.Add(parameterName, dbType, size, direction, isNullable, precision, scale, true, sourceColumn, sourceVersion, true, value);
        }

        /// <summary>
        /// Adds the specified <see cref="CommonDbParameter"/> object to the <see cref="CommonDbParameterCollection"/>,
        /// parameter name and its <see cref="DbType"/> with the size.
        /// </summary>
        /// <param name="parameterName">The name of the parameter.</param>
        /// <param name="dbType">One of the <see cref="DbType"/> values.</param>
        /// <param name="size">Parameter Size.</param>
        /// <param name="direction">One of the <see cref="ParameterDirection"/> values.</param>
        /// <param name="isNullable">A Boolean where true indicates that the value is nullable.</param>
        /// <param name="precision">The total number of characters.</param>
        /// <param name="scale">The number of decimal places.</param>
        /// <param name="setSourceColumn">A Boolean indicating sourceColumn is set.</param>
        /// <param name="sourceColumn">The name of the source column.</param>
        /// <param name="sourceVersion">One of the <see cref="DataRowVersion"/> values.</param>
        /// <param name="setValue">A Boolean indicating value is set.</param>
        /// <param name="value">An <see cref="Object"/> that is the value of the CommonDbParameter.</param>
        /// <returns>The CommonDbParameter object at the specified index.</returns>

        public virtual TParameter Add(String parameterName, DbType? dbType, Int32? size, ParameterDirection? direction, Boolean? isNullable,
            Byte? precision, Byte? scale, Boolean setSourceColumn, String sourceColumn, DataRowVersion? sourceVersion, Boolean setValue, Object value)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            // Empty names are rejected here, although the ParameterName setter itself would accept
            // one.
            if (parameterName.Length == 0)
            {
                throw new ArgumentException(Resources.Argument_EmptyParameterName, "parameterName");
            }

            // The provider must create a parameter of exactly TParameter; any other type, or null,
            // is treated as a provider implementation error.
            var parameter = this.provider.CreateParameter() as TParameter;

            if (parameter == null)
            {
                throw new InvalidImplementException(Resources.InvalidImplement_CommonDbParameterCollection_CreateParameter);
            }

            // The name is set first; it goes through the leading-mark check, so a name like "@id"
            // throws before the parameter is added.
            parameter.ParameterName = parameterName;

            if (dbType.HasValue)
            {
                parameter.DbType = dbType.Value;
            }

            if (size.HasValue)
            {
                parameter.Size = size.Value;
            }

            if (direction.HasValue)
            {
                parameter.Direction = direction.Value;
            }

            if (isNullable.HasValue)
            {
                parameter.IsNullable = isNullable.Value;
            }

            if (precision.HasValue)
            {
                parameter.Precision = precision.Value;
            }

            if (scale.HasValue)
            {
                parameter.Scale = scale.Value;
            }

            // A plain null cannot mean "not given" for a string, so a separate flag decides
            // whether SourceColumn is written; the same holds for value below.
            if (setSourceColumn)
            {
                parameter.SourceColumn = sourceColumn;
            }

            if (sourceVersion.HasValue)
            {
                parameter.SourceVersion = sourceVersion.Value;
            }

            // Setting the value here raises ParameterChanged on the parameter before it is added,
            // when no one is subscribed, so no value-changed event reaches the collection.
            if (setValue)
            {
                parameter.Value = value;
            }

            return this.Add(parameter);
        }

        /// <summary>
        /// Inserts a <see cref="CommonDbParameter"/> object into the
        /// <see cref="CommonDbParameterCollection"/> at the specified
        /// <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="value">The <see cref="CommonDbParameter"/> object to insert into
        /// the <see cref="CommonDbParameterCollection"/>.</param>

        public virtual void Insert(Int32 index, TParameter value)
        {
            // No null check: a null value throws on NativeDbDataParameter before either list
            // changes.
            this.collection.Insert(index, value.NativeDbDataParameter);
            this.list.Insert(index, value);
            this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterAdded, value));
        }

        /// <summary>
        /// Removes the specified <see cref="CommonDbParameter"/> object from the collection.
        /// </summary>
        /// <param name="value">The <see cref="CommonDbParameter"/> object to remove
        /// from the <see cref="CommonDbParameterCollection"/>.</param>

        public virtual void Remove(TParameter value)
        {
            // Removal is not checked for membership; ParameterRemoved fires and detaches the
            // handler even if the parameter was not in the collection.
            this.collection.Remove(value.NativeDbDataParameter);
            this.list.Remove(value);
            this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterRemoved, value));
        }

        /// <summary>
        /// Removes the <see cref="CommonDbParameter"/> with the specified name from
        /// the <see cref="CommonDbParameterCollection"/>.
        /// </summary>
        /// <param name="parameterName">Parameter Name.</param>

        public void RemoveAt(String parameterName)
        {
            Int32 index = this.IndexOf(parameterName);

            if (index == -1)
            {
                throw new ArgumentException(
                    Utility.Format(
                        Resources.Argument_CommonDbParameterCollection_ParameterNameNotFound,
                        parameterName),
                    "parameterName");
            }

            // Names are matched exactly and case-sensitively, since IndexOf(String) uses ordinal
            // string equality.
            this.RemoveAt(index);
        }

        /// <summary>
        /// Removes the <see cref="CommonDbParameter"/> from
        /// the <see cref="CommonDbParameterCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">Index number.</param>

        public virtual void RemoveAt(Int32 index)
        {
            ((IList)this.collection).RemoveAt(index);

            // The item is read before removal from the wrapper list so the removed-event can name
            // it; the native collection has already dropped its entry at this point.
            TParameter item = this.list[index];
            this.list.RemoveAt(index);
            this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterRemoved, item));
        }

        /// <summary>
        /// Removes all <see cref="CommonDbParameter"/> values from the <see cref="CommonDbParameterCollection"/>.
        /// </summary>

        public virtual void Clear()
        {
            // A snapshot is taken because events are raised after both lists are emptied, and each
            // event must still carry its parameter.
            TParameter[] list = new TParameter[this.list.Count];
            this.list.CopyTo(list, 0);

            this.collection.Clear();
            this.list.Clear();

            // One ParameterRemoved event per former item, in original order; each also detaches
            // this collection's handler from that parameter.
            foreach (var item in list)
            {
                this.OnParameterChanged(new CommandParameterEventArgs(CommandParameterEventType.ParameterRemoved, item));
            }
        }

        /// <summary>
        /// Gets the location of the specified <see cref="CommonDbParameter"/> with the specified <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The <see cref="CommonDbParameter"/> to find.</param>
        /// <returns>
        /// The zero-based location of the specified <see cref="CommonDbParameter"/>
        /// with the specified value.
        /// Otherwise, it returns -1.
        /// </returns>

        public virtual Int32 IndexOf(TParameter value)
        {
            // The position is looked up in the native collection; it matches the wrapper list's
            // index only while both stay in step.
            return this.collection.IndexOf(value.NativeDbDataParameter);
        }

        /// <summary>
        /// Gets the location of the <see cref="CommonDbParameter"/> in the collection with a specific <paramref name="parameterName"/>.
        /// </summary>
        /// <param name="parameterName">Parameter Name.</param>
        /// <returns>
        /// The zero-based location of the <see cref="CommonDbParameter"/> in the collection with a specific parameterName.
        /// Otherwise, it returns -1.
        /// </returns>

        public virtual Int32 IndexOf(String parameterName)
        {
            // Bounded by the native count but reads the wrapper list, so the two must have the
            // same length or this indexes out of range.
            for (Int32 i = 0; i < this.collection.Count; i++)
            {
                TParameter parameter = this.list[i];

                // Compares bare names, so callers pass "id", not "@id"; the first match wins if
                // names repeat.
                if (parameter.ParameterName == parameterName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="CommonDbParameter"/> with the specified value is in the <see cref="CommonDbParameterCollection"/>.
        /// </summary>
        /// <param name="value"><see cref="CommonDbParameter"/> Object</param>
        /// <returns>
        /// true if the value parameter is in the <see cref="CommonDbParameterCollection"/>; otherwise false.
        /// </returns>

        public virtual Boolean Contains(TParameter value)
        {
            // Membership is decided by the wrapped native object, so two wrappers around the same
            // native parameter count as the same item.
            return this.collection.Contains(value.NativeDbDataParameter);
        }

        /// <summary>
        /// Gets a value indicating whether a <see cref="CommonDbParameter"/> with the specified parameter name exists in the collection.
        /// </summary>
        /// <param name="parameterName">Name of the <see cref="CommonDbParameter"/> object to find.</param>
        /// <returns>
        /// true if the value parameterName is in the <see cref="CommonDbParameterCollection"/>; otherwise false.
        /// </returns>

        public virtual Boolean Contains(String parameterName)
        {
            // A null name matches only a parameter whose bare name is null.
            return !(this.IndexOf(parameterName) == -1);
        }

        #region ICommonDbParameterCollection

        ICommonDbParameter ICommonDbParameterCollection.Add(ICommonDbParameter parameter)
        {
            return this.Add(Utility.EnsureArgumentType<TParameter>(parameter, "parameter"));
        }

        ICommonDbParameter ICommonDbParameterCollection.Add(String parameterName, Object value)
        {
            return this.Add(parameterName, value);
        }

        ICommonDbParameter ICommonDbParameterCollection.Add(String parameterName, DbType dbType)
        {
            return this.Add(parameterName, dbType);
        }

        ICommonDbParameter ICommonDbParameterCollection.Add(String parameterName, DbType dbType, Int32 size)
        {
            return this.Add(parameterName, dbType, size);
        }

        ICommonDbParameter ICommonDbParameterCollection.Add(String parameterName, DbType dbType, Int32 size, String sourceColumn)
        {
            return this.Add(parameterName, dbType, size, sourceColumn);
        }

        ICommonDbParameter ICommonDbParameterCollection.Add(String parameterName, DbType dbType, Int32 size, ParameterDirection direction, Boolean isNullable,
            Byte precision, Byte scale, String sourceColumn, DataRowVersion sourceVersion, Object value)
        {
            // This calls the ten-argument overload, which always applies sourceColumn and value.
            return this.Add(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
        }

        void ICommonDbParameterCollection.Insert(Int32 index, ICommonDbParameter value)
        {
            this.Insert(index, Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        void ICommonDbParameterCollection.Remove(ICommonDbParameter item)
        {
            this.Remove(Utility.EnsureArgumentType<TParameter>(item, "value"));
        }

        Int32 ICommonDbParameterCollection.IndexOf(ICommonDbParameter value)
        {
            return this.IndexOf(Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        Boolean ICommonDbParameterCollection.Contains(ICommonDbParameter item)
        {
            return this.Contains(Utility.EnsureArgumentType<TParameter>(item, "value"));
        }

        #endregion

        #region IDataParameterCollection

        Boolean IDataParameterCollection.Contains(String parameterName)
        {
            return this.Contains(parameterName);
        }

        Int32 IDataParameterCollection.IndexOf(String parameterName)
        {
            return this.IndexOf(parameterName);
        }

        void IDataParameterCollection.RemoveAt(String parameterName)
        {
            this.RemoveAt(parameterName);
        }

        #endregion

        #region IList<ICommonDbParameter>

        Int32 IList<ICommonDbParameter>.IndexOf(ICommonDbParameter item)
        {
            return this.IndexOf(Utility.EnsureArgumentType<TParameter>(item, "item"));
        }

        void IList<ICommonDbParameter>.Insert(Int32 index, ICommonDbParameter item)
        {
            this.Insert(index, Utility.EnsureArgumentType<TParameter>(item, "item"));
        }

        void IList<ICommonDbParameter>.RemoveAt(Int32 index)
        {
            this.RemoveAt(index);
        }

        #endregion

        #region ICollection<ICommonDbParameter>

        void ICollection<ICommonDbParameter>.Add(ICommonDbParameter item)
        {
            this.Add(Utility.EnsureArgumentType<TParameter>(item, "item"));
        }

        Boolean ICollection<ICommonDbParameter>.Contains(ICommonDbParameter item)
        {
            return this.Contains(Utility.EnsureArgumentType<TParameter>(item, "item"));
        }

        void ICollection<ICommonDbParameter>.CopyTo(ICommonDbParameter[] array, Int32 arrayIndex)
        {
            ((ICollection)this.list).CopyTo(array, arrayIndex);
        }

        Boolean ICollection<ICommonDbParameter>.Remove(ICommonDbParameter item)
        {
            var parameter = Utility.EnsureArgumentType<TParameter>(item, "item");
            // Membership is checked before removal because Remove itself reports nothing; the
            // result tells whether anything was actually removed.
            var result = this.Contains(parameter);
            this.Remove(parameter);
            return result;
        }

        #endregion

        #region IEnumerable<ICommonDbParameter>

        IEnumerator<ICommonDbParameter> IEnumerable<ICommonDbParameter>.GetEnumerator()
        {
            // A fresh list is built so the enumerator yields the interface type; later changes to
            // the collection do not affect an enumeration already begun.
            return this.list.ConvertAll<ICommonDbParameter>(input => input).GetEnumerator();
        }

        #endregion

        #region IList

        Int32 IList.Add(Object value)
        {
            this.Add(Utility.EnsureArgumentType<TParameter>(value, "value"));
            // Add always appends, so the new item's index is the last one.
            return this.Count - 1;
        }

        Boolean IList.Contains(Object value)
        {
            return this.Contains(Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        Int32 IList.IndexOf(Object value)
        {
            return this.IndexOf(Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        void IList.Insert(Int32 index, Object value)
        {
            this.Insert(index, Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        void IList.Remove(Object value)
        {
            this.Remove(Utility.EnsureArgumentType<TParameter>(value, "value"));
        }

        #endregion

        #region ICollection

        void ICollection.CopyTo(Array array, Int32 index)
        {
            // Any array whose element type can hold the parameters is filled.
            ((ICollection)this.list).CopyTo(array, index);
        }

        #endregion

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Private Methods

        private void OnParameterChanged(CommandParameterEventArgs e)
        {
            // Removing detaches this collection from the parameter so a removed parameter no
            // longer reports changes here and can be collected independently.
            if (e.Type == CommandParameterEventType.ParameterRemoved)
            {
                // EventAccessor attaches and detaches by event name, so the parameter type must
                // expose an event named exactly "ParameterChanged".
                global::EvvaVik.ZalriNia.Framework.Reflection.EventAccessor.RemoveEventHandler(e.Parameter, "ParameterChanged", this.parameterChangedHandler);
            }
            else if (e.Type == CommandParameterEventType.ParameterAdded)
            {
                // Added parameters are subscribed so their value changes are forwarded through
                // this collection's event.
                global::EvvaVik.ZalriNia.Framework.Reflection.EventAccessor.AddEventHandler(e.Parameter, "ParameterChanged", this.parameterChangedHandler);
            }

            // Added, removed and forwarded value-changed events all reach subscribers through this
            // single path, with this collection as sender.
            var handler = this.ParameterChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void ParameterChangedHandler(Object source, CommandParameterEventArgs e)
        {
            // A parameter's own event is re-raised unchanged; its type is neither added nor
            // removed, so subscriptions are left alone.
            this.OnParameterChanged(e);
        }

        #endregion

        #endregion

        #region Fields

        [NonSerialized]
        private Object syncRoot;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TProvider provider;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T collection;

        /// <summary>
        /// The wrapper list mirrors the native collection item for item so indexes, enumeration and
        /// events can hand back TParameter objects.
        /// </summary>
        private readonly List<TParameter> list = new List<TParameter>();

        private readonly EventHandler<CommandParameterEventArgs> parameterChangedHandler;

        #endregion
    }
}
