/*
 * Wraps a target collection while JSON array items are read into it. AddItem converts each item
 * toward the member type when possible, then invokes the add method that the constructor found.
 * ToObject returns the filled collection, optionally converted to the final array type. The
 * IJsonStructureCreator members build containers for nested values, and these are untyped when no
 * member type is given.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json {
    [DebuggerDisplay(@"\{Name = {name}\}")]
    public sealed class JsonArray : IJsonStructureCreator {
        private const BindingFlags InstanceInvokeBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly string name;
        private readonly object collection;

        private readonly TypeConverter arrayCollectionConverger;
        private readonly Type arrayType;
        private readonly Type arrayMemberType;
        private readonly TypeConverter arrayMemberTypeConverter;
        private readonly TypeCode underlyingTypeCode;
        private readonly MethodInfo addMethodInfo;

        internal JsonArray(string name, object collection)
            : this(name, collection, null, null) {}
        internal JsonArray(string name, object collection, Type arrayMemberType, TypeConverter arrayMemberTypeConverter)
            : this(name, collection, null, null, arrayMemberType, arrayMemberTypeConverter) {}
        internal JsonArray(string name, object collection, TypeConverter arrayCollectionConverger, Type arrayType, Type arrayMemberType, TypeConverter arrayMemberTypeConverter) {
            this.name = name;
            this.collection = collection;
            this.arrayCollectionConverger = arrayCollectionConverger;
            this.arrayType = arrayType;
            this.arrayMemberType = arrayMemberType;
            this.arrayMemberTypeConverter = arrayMemberTypeConverter;
            // Nullable member types are unwrapped first, so int? gives TypeCode.Int32; with no
            // member type the code is Empty.
            this.underlyingTypeCode = (arrayMemberType == null) ? TypeCode.Empty :
                Type.GetTypeCode(Nullable.GetUnderlyingType(arrayMemberType) ?? arrayMemberType);
            // The add method is resolved once from the collection's runtime type, so the
            // collection must be non-null here. AddItem then reuses the method for every item.
            this.addMethodInfo = MemberFinder.FindAddMethod(collection.GetType(), arrayMemberType);
        }

        // for IJsonStructureCreator
        TypeCode IJsonStructureCreator.UnderlyingTypeCode {
            get { return underlyingTypeCode; }
        }
        internal object ContainerCollection {
            get { return collection; }
        }

        /// <summary>
        /// Conversion runs only when all of these conditions hold. For example, the string "5" for
        /// an int member with a converter that accepts strings becomes 5. A null item, or one
        /// already of the member type, passes through unchanged.
        /// </summary>
        public void AddItem(object item) {
            // Converts the specified value for the Array member type.
            if ((item != null) && (arrayMemberType != null) &&
                !arrayMemberType.IsInstanceOfType(item) &&
                arrayMemberTypeConverter != null && arrayMemberTypeConverter.CanConvertFrom(item.GetType()))
                item = arrayMemberTypeConverter.ConvertFrom(item);
            // Reflection wraps anything the add method throws in a TargetInvocationException. The
            // inner exception is rethrown inside an ArgumentException that names the item and the
            // array, or "(array)" when the array is unnamed.
            try {
                addMethodInfo.Invoke(collection, new[]{item});
            } catch (TargetInvocationException ex) {
                throw new ArgumentException(Utility.Format(Resources.Argument_CannotAddToCollection, item, name ?? "(array)"), ex.InnerException);
            }
        }
        public object ToObject() {
            // With no converger, the result is the same collection object that AddItem filled.
            if (arrayCollectionConverger == null) return collection;
            return arrayCollectionConverger.ConvertTo(collection, arrayType);
        }

        // { IJsonStructureCreator
        JsonArray IJsonStructureCreator.CreateArray(object bean) {
            if (arrayMemberType == null)
                return JsonAnonymousMemberInfo.CreateArray();
            return JsonUtility.CreateArray(null, arrayMemberType);
        }
        object IJsonStructureCreator.CreateObject(object bean) {
            if (arrayMemberType == null)
                return new OrderedDictionary<string, object>();
            return InstanceCreator.Invoke<object>(arrayMemberType, InstanceInvokeBindingFlags, null, null);
        }
        // } IJsonStructureCreator
    }
}
