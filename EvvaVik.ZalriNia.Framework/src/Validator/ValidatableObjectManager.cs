using System;
using System.Reflection;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Validator
{
    /// <summary>
    /// A class that manages validation about <see cref="IValidatable"/> instance by verifying <see cref="ValidatorAttribute"/> 
    /// for the property..
    /// </summary>
    internal static class ValidatableObjectManager
    {
        #region Fields
        /// <summary>
        /// Targets are found by reflection once for each type and then cached under the type. Later
        /// calls reuse the same array, so callers must not change it.
        /// </summary>
        private static readonly ObjectCacheManager<Type, ValidationTarget[]> CacheManager
            = new ObjectCacheManager<Type, ValidationTarget[]>(
                typeof(ValidatableObjectManager).FullName,
                (type) =>
                {
                    // The search covers fields and properties with at least one
                    // ValidatorAttribute. A type with none is cached as an empty array.
                    MemberInfo[] members = MemberFinder.FindAllByAttribute(
                        type, typeof(ValidatorAttribute), MemberTypes.Field | MemberTypes.Property);
                    var targets = new ValidationTarget[members.Length];
                    for (int index = 0; index < members.Length; index++)
                    {
                        targets[index] = new ValidationTarget(members[index]);
                    }
                    return (targets);
                });
        #endregion

        #region Methods
        #region Internals
        /// <summary>
        /// Gets validation targets in the specified object instance.
        /// </summary>
        /// <param name="obj">
        /// An instance of the object which is able to be validated, or can contain such an instance.
        /// </param>
        /// <returns>
        /// A <see cref="ValidationTarget"/> array object containing validation targets in the object instance.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="obj"/> was null.</exception>
        /// <remarks>
        /// Any target data of the returned array will not be initialized; you must initialize this before validation.
        /// </remarks>
        internal static IEnumerable<ValidationTarget> Get(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // The runtime type is used, not the declared type, so attributes declared on a
            // subclass are included.
            return (ValidatableObjectManager.CacheManager.Get(obj.GetType()));
        }

        /// <summary>
        /// Gets validation targets in the specified type.
        /// </summary>
        /// <param name="type">A <see cref="Type"/> object.</param>
        /// <returns>
        /// A <see cref="ValidationTarget"/> array object containing validation targets in the type.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="type"/> was null.</exception>
        /// <remarks>
        /// Any target data of the returned array will not be initialized; you must initialize this before validation.
        /// </remarks>
        internal static ValidationTarget[] Get(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return (ValidatableObjectManager.CacheManager.Get(type));
        }
        #endregion
        #endregion
    }
}
