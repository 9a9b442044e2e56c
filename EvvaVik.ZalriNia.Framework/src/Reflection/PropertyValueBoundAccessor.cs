using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Represents the bound value accessor for a property.
    /// </summary>
    /// 
    /// <typeparam name="TObject">Type of object.</typeparam>
    /// <typeparam name="TValue">Type of property.</typeparam>
    /// 
    /// <remarks>
    /// In current version of .NET Framework, can not support nested generic class perfectly.
    /// Many functions are not good enough.
    /// </remarks>
    internal class PropertyValueBoundAccessor<TObject, TValue> : PropertyValueAccessor
    {
        #region Delegate

        #region GetterDelegate

        /// <summary>
        /// Represents the getter method for properties.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <returns>Value of the property.</returns>
        internal delegate TValue GetterDelegate(TObject obj);

        #endregion

        #region SetterDelegate

        /// <summary>
        /// Represents the setter method for properties.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <param name="value">The value to be set.</param>
        internal delegate void SetterDelegate(TObject obj, TValue value);

        #endregion

        #endregion

        private readonly GetterDelegate getter;
        private readonly SetterDelegate setter;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueBoundAccessor{TObject, TValue}"/>
        /// class.
        /// </summary>
        /// 
        /// <param name="propertyInfo">The target property.</param>
        /// <param name="getter">The getter delegate for the property.</param>
        /// <param name="setter">The setter delegate for the property.</param>
        internal PropertyValueBoundAccessor(PropertyInfo propertyInfo, GetterDelegate getter
            , SetterDelegate setter)
            : base(propertyInfo)
        {
            this.getter = getter;
            this.setter = setter;
        }

        /// <summary>
        /// Gets value of the object.
        /// </summary>
        /// 
        /// <param name="obj">The object which contains this property.</param>
        /// 
        /// <returns>
        /// Value of the property in specified object.
        /// </returns>
        public override object GetValue(object obj)
        {
            // The cast to TObject throws InvalidCastException for an object of the wrong type, and
            // a null getter throws NullReferenceException for a write-only property.
            return this.getter((TObject)obj);
        }

        /// <summary>
        /// Sets value of the object.
        /// </summary>
        /// 
        /// <param name="obj">The object which contains this property.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object obj, object value)
        {
            // A null value becomes default(TValue), so setting null on a value-type property
            // stores zero or its equivalent instead of failing the unboxing cast.
            this.setter((TObject)obj, (TValue)(value ?? default(TValue)));
        }
    }
}
