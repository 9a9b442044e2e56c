using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Reflection
{
    /// <summary>
    /// Provides value accessor for <see cref="FieldInfo"/> and <see cref="PropertyInfo"/>.
    /// </summary>
    public abstract class MemberValueAccessor
    {
        /// <summary>
        /// Gets the name of member of which provides accessing value.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the type of member value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
        public abstract Type Type { get; }

        /// <summary>
        /// Gets a value that indicates whether the member can be read.
        /// </summary>
        public abstract bool CanRead { get; }

        /// <summary>
        /// Gets a value that indicates whether the member can be written.
        /// </summary>
        public abstract bool CanWrite { get; }

        #region GetValue/SetValue

        /// <summary>
        /// When overridden in a derived class, returns the value of this member from the object.
        /// </summary>
        /// 
        /// <param name="obj">The object whose member value will be returned.</param>
        /// 
        /// <returns>The value of the member.</returns>
        /// 
        /// <exception cref="ArgumentNullException">The param <paramref name="obj"/> is null.</exception>
        /// <exception cref="ArgumentException">Derived class does not implement this method.</exception>
        /// <exception cref="ArgumentException">The member is not access-able, eg. write-only.</exception>
        /// <exception cref="TargetException">The method is invoked on an object that does not support it.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public abstract object GetValue(object obj);

        /// <summary>
        /// When overridden in a derived class, sets the value of this member on the object passed.
        /// </summary>
        /// 
        /// <param name="obj">The object whose member value will be set.</param>
        /// <param name="value">The object that contains value to set.</param>
        /// 
        /// <exception cref="ArgumentNullException">The param <paramref name="obj"/> is null.</exception>
        /// <exception cref="ArgumentException">Derived class does not implement this method.</exception>
        /// <exception cref="ArgumentException">The member is not access-able, eg. read-only.</exception>
        /// <exception cref="TargetException">The method is invoked on an object that does not support it.</exception>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "OK.")]
        public abstract void SetValue(object obj, object value);

        #endregion

        #region GetInstance

        /// <summary>
        /// Gets an instance of <see cref="MemberValueAccessor"/> specified by <see cref="MemberInfo"/>
        /// object.
        /// </summary>
        /// 
        /// <param name="memberInfo">
        /// The MemberInfo to accessing value. It should be a <see cref="FieldInfo"/> object or
        /// a <see cref="PropertyInfo"/> object.
        /// </param>
        /// 
        /// <returns>
        /// An instance of <see cref="MemberValueAccessor"/> provides specified member information.
        /// </returns>
        /// 
        /// <exception cref="ArgumentException">
        /// The type of <paramref name="memberInfo"/> is not <see cref="FieldInfo"/> and
        /// <see cref="PropertyInfo"/>.
        /// </exception>
        public static MemberValueAccessor GetInstance(MemberInfo memberInfo)
        {
            // Null is rejected before the type tests so the exception names the argument instead
            // of coming from the later message.
            if (memberInfo == null)
            {
                throw new ArgumentNullException("memberInfo");
            }

            // Properties are checked before fields; any other member kind, such as a method or
            // event, ends in the ArgumentException below.
            var property = memberInfo as PropertyInfo;

            if (property != null)
            {
                return PropertyValueAccessor.CreateInstance(property);
            }

            var field = memberInfo as FieldInfo;

            if (field != null)
            {
                return new FieldValueAccessor(field);
            }

            throw new ArgumentException(
                Utility.Format(Resources.Argument_MemberValueAccessor_InvalidMemberInfoType, memberInfo.Name),
                "memberInfo");
        }
        #endregion
    }
}
