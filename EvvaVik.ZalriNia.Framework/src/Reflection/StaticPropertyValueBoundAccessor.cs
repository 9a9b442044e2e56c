using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Represents the bound value accessor for a static property.
    /// </summary>
    /// 
    /// <typeparam name="TValue">Type of property.</typeparam>
    /// 
    /// <remarks>
    /// In current version of .NET Framework, can not support nested generic class perfectly.
    /// Many functions are not good enough.
    /// </remarks>
    internal class StaticPropertyValueBoundAccessor<TValue> : PropertyValueAccessor
    {
        #region Delegate

        #region GetterDelegate

        /// <summary>
        /// Represents the getter method for properties.
        /// </summary>
        /// <returns>Value of the property.</returns>
        internal delegate TValue GetterDelegate();

        #endregion

        #region SetterDelegate

        /// <summary>
        /// Represents the setter method for properties.
        /// </summary>
        /// <param name="value">The value to be set.</param>
        internal delegate void SetterDelegate(TValue value);

        #endregion

        #endregion

        private readonly GetterDelegate getter;
        private readonly SetterDelegate setter;

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticPropertyValueBoundAccessor{TValue}"/>
        /// class.
        /// </summary>
        /// 
        /// <param name="propertyInfo">The target property.</param>
        /// <param name="getter">The getter delegate for the property.</param>
        /// <param name="setter">The setter delegate for the property.</param>
        internal StaticPropertyValueBoundAccessor(PropertyInfo propertyInfo, GetterDelegate getter
            , SetterDelegate setter)
            : base(propertyInfo)
        {
            this.getter = getter;
            this.setter = setter;
        }

        /// <summary>
        /// Gets value of the property.
        /// </summary>
        /// 
        /// <param name="obj">Not used.</param>
        /// 
        /// <returns>
        /// Value of the property.
        /// </returns>
        public override object GetValue(object obj)
        {
            // The obj argument is ignored because a static getter takes no target.
            return this.getter();
        }

        /// <summary>
        /// Sets value of the object.
        /// </summary>
        /// 
        /// <param name="obj">Not used.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object obj, object value)
        {
            // As with instance properties, null is turned into default(TValue) before the cast.
            this.setter((TValue)(value ?? default(TValue)));
        }
    }
}
