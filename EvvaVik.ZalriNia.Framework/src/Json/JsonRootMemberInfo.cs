/*
 * Describes the top level of a JSON value being read into .NET objects, in one of three modes.
 * With no type, containers come from JsonAnonymousMemberInfo. With a type only, a new array
 * wrapper or instance of that type is created. With an existing root object, that object itself is
 * filled. The constructor classifies the type once as array, raw or other, and CreateArray and
 * CreateObject reject JSON whose shape contradicts that classification.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.ComponentModel;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json {
    internal class JsonRootMemberInfo : IJsonMemberAccessor, IJsonStructureCreator {
        private const BindingFlags InstanceInvokeBindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        private readonly Type instanceType;
        private readonly TypeCode underlyingTypeCode;

        private readonly object rootBean;
        private readonly bool isRawValue;
        /// <summary>
        /// This is null only when no type is given, and then the root accepts either an array or an
        /// object.
        /// </summary>
        private readonly bool? isCollection;
        private readonly Type arrayMemberType;
        private readonly TypeConverter arrayMemberTypeConverter;

        internal JsonRootMemberInfo() : this((Type) null) {}
        /// <summary>
        /// The chained constructor runs first on rootBean's runtime type, so rootBean must be
        /// non-null; the field is assigned afterwards.
        /// </summary>
        internal JsonRootMemberInfo(object rootBean) : this(rootBean.GetType()) {
            this.rootBean = rootBean;
        }
        internal JsonRootMemberInfo(Type type) {
            if (type == null) // for JsonAnonymousMemberInfo
                return;
            this.instanceType = type;
            this.underlyingTypeCode = Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type);
            // arrayMemberType is filled as an out value. Its converter is built only for array
            // types whose member type is known.
            var valueType = JsonUtility.ResolveRealValueType(type, null, JsonValueType.Auto, out arrayMemberType);
            switch (valueType) {
            case JsonValueType.Array:
                this.isCollection = true;
                if (arrayMemberType != null)
                    this.arrayMemberTypeConverter = TypeExtendedDescriptor.GetConverter(arrayMemberType);
                break;
            case JsonValueType.Raw:
                this.isRawValue = true;
                this.isCollection = false;
                break;
            default:
                this.isCollection = false;
                break;
            }
        }

        // { IJsonMemberAccessor, IJsonStructureCreator
        TypeCode IJsonStructureCreator.UnderlyingTypeCode {
            get { return underlyingTypeCode; }
        }
        string IJsonMemberAccessor.Name {
            get { return null; }
        }
        bool IJsonMemberAccessor.IsRawValue {
            get { return isRawValue; }
        }
        JsonArray IJsonStructureCreator.CreateArray(object bean) {
            return CreateArray();
        }
        object IJsonStructureCreator.CreateObject(object bean) {
            return CreateObject();
        }
        /// <summary>
        /// Does nothing, because the root has no enclosing object to store a value in.
        /// </summary>
        void IJsonMemberAccessor.SetValue(object bean, object value, CultureInfo culture) {}
        // } IJsonMemberAccessor, IJsonStructureCreator

        private JsonArray CreateArray() {
            // Throws when the type is known not to be a collection. When isCollection is null,
            // instanceType is null too, so the anonymous array is used.
            if (isCollection != null && !isCollection.GetValueOrDefault())
                throw new FormatException(Utility.Format(Resources.Format_JsonRootMemberInfo_RootMemberIsNotArray, instanceType.FullName));
            if (instanceType == null)
                return JsonAnonymousMemberInfo.CreateArray();
            // Wrapping the existing root object makes AddItem add items into the caller's own
            // collection instead of a new one.
            if (rootBean != null)
                return new JsonArray(null, rootBean, arrayMemberType, arrayMemberTypeConverter);
            return JsonUtility.CreateArray(null, instanceType, arrayMemberType, arrayMemberTypeConverter);
        }
        private object CreateObject() {
            if (isCollection != null && isCollection.GetValueOrDefault())
                throw new FormatException(Utility.Format(Resources.Format_JsonRootMemberInfo_RootMemberIsNotObject, instanceType.FullName));
            if (instanceType == null)
                return JsonAnonymousMemberInfo.CreateObject();
            // An existing root object is returned as is so that members are set on it. Otherwise a
            // new instance is created, and the binding flags allow non-public constructors.
            return rootBean ?? InstanceCreator.Invoke<object>(instanceType, InstanceInvokeBindingFlags, null, null);
        }
    }
}
