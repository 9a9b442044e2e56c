using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Represents the a property accessor.
    /// </summary>
    internal abstract class PropertyValueAccessor : MemberValueAccessor
    {
        private readonly PropertyInfo propertyInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyValueAccessor"/> class.
        /// </summary>
        /// 
        /// <param name="propertyInfo">The <see cref="PropertyInfo"/> object.</param>
        protected PropertyValueAccessor(PropertyInfo propertyInfo)
        {
            this.propertyInfo = propertyInfo;
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public override string Name
        {
            get { return this.propertyInfo.Name; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// 
        /// <remarks>
        /// This property has added the <see cref="SuppressMessageAttribute"/> to disable
        /// rule check. The added reason is "OK, 'Type' is simple."
        /// </remarks>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public override Type Type
        {
            get { return this.propertyInfo.PropertyType; }
        }

        /// <summary>
        /// Gets a value that indicates whether the property can be read.
        /// </summary>
        public override bool CanRead
        {
            get { return this.propertyInfo.CanRead; }
        }

        /// <summary>
        /// Gets the <see cref="PropertyInfo"/> object.
        /// </summary>
        public PropertyInfo PropertyInfo
        {
            get { return propertyInfo; }
        }

        /// <summary>
        /// Gets a value that indicates whether the property can be written.
        /// </summary>
        public override bool CanWrite
        {
            get { return this.propertyInfo.CanWrite; }
        }

        #region CreateInstance

        /// <summary>
        /// Create a instance of <see cref="PropertyValueAccessor"/> is specified by
        /// <see cref="PropertyInfo"/> object.
        /// </summary>
        /// 
        /// <param name="propertyInfo">
        /// The <see cref="PropertyInfo"/> object to create <see cref="PropertyValueAccessor"/> object.
        /// </param>
        /// 
        /// <returns>
        /// The created instance of <see cref="PropertyValueAccessor"/> specified by <see cref="PropertyInfo"/>
        /// object.
        /// </returns>
        internal static PropertyValueAccessor CreateInstance(PropertyInfo propertyInfo)
        {
            // Non-public accessors are included, so a property with a private setter still gets a
            // working setter.
            MethodInfo getter = propertyInfo.CanRead ? propertyInfo.GetGetMethod(true) : null;
            MethodInfo setter = propertyInfo.CanWrite ? propertyInfo.GetSetMethod(true) : null;

            // A property with neither getter nor setter would leave both null and throw here; the
            // static flag is taken from whichever accessor exists.
            bool isStatic = (getter ?? setter).IsStatic;
            // Open-instance delegates cannot call the accessors of a struct through a boxed
            // instance, so struct properties go through reflection instead.
            if (!isStatic && propertyInfo.ReflectedType.IsValueType)
                return new ReflectedPropertyValueAccessor(propertyInfo);

            Type type;
            Type getterDelegateType;
            Type setterDelegateType;

            if (isStatic)
            {
                type = typeof(StaticPropertyValueBoundAccessor<>).MakeGenericType(propertyInfo.PropertyType);
                getterDelegateType = typeof(StaticPropertyValueBoundAccessor<>.GetterDelegate).MakeGenericType(propertyInfo.PropertyType);
                setterDelegateType = typeof(StaticPropertyValueBoundAccessor<>.SetterDelegate).MakeGenericType(propertyInfo.PropertyType);
            }
            else
            {
                // ReflectedType is used as the object type, so the getter delegate binds to the
                // type the property was obtained from.
                type = typeof(PropertyValueBoundAccessor<,>).MakeGenericType(propertyInfo.ReflectedType, propertyInfo.PropertyType);
                getterDelegateType = typeof(PropertyValueBoundAccessor<,>.GetterDelegate).MakeGenericType(propertyInfo.ReflectedType, propertyInfo.PropertyType);
                setterDelegateType = typeof(PropertyValueBoundAccessor<,>.SetterDelegate).MakeGenericType(propertyInfo.ReflectedType, propertyInfo.PropertyType);
            }

            // Strongly typed open delegates are built once here, so later get and set calls avoid
            // reflection invocation.
            return InstanceCreator.Invoke<PropertyValueAccessor>(type
                , BindingFlags.NonPublic | BindingFlags.Instance
                , new Type[] { typeof(PropertyInfo), getterDelegateType, setterDelegateType }
                , new object[] { 
                    propertyInfo
                    , getter != null ? Delegate.CreateDelegate(getterDelegateType, getter) : null
                    , setter != null ? Delegate.CreateDelegate(setterDelegateType, setter) : null });
        }

        #endregion

        /// <summary>
        /// Reads and writes a struct property through reflection; a write changes the boxed
        /// instance passed in.
        /// </summary>
        private sealed class ReflectedPropertyValueAccessor : PropertyValueAccessor
        {
            internal ReflectedPropertyValueAccessor(PropertyInfo propertyInfo)
                : base(propertyInfo)
            {
            }

            public override object GetValue(object obj)
            {
                return this.PropertyInfo.GetValue(obj, null);
            }

            public override void SetValue(object obj, object value)
            {
                this.PropertyInfo.SetValue(obj, value, null);
            }
        }
    }
}
