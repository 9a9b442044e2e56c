/*
 * Binds one reflected member of a target object to a value read from the current HTTP request. The
 * constructor chooses a TypeConverter once. It takes it from a TypeConverterAttribute on the
 * member or from the member type, and it records the element type for array members.
 * InitializeTarget finds the parameter name and looks the value up in uploaded files, then the
 * form, then the query string. It then converts the value through ConvertValueType or the array
 * rules and stores it with MemberValueAccessor. A required value that is missing raises
 * ArgumentException.
 */
namespace EvvaVik.ZalriNia.Framework.Web.Process
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Web;
    using System.Threading;

    using EvvaVik.ZalriNia.Framework.ComponentModel;
    using EvvaVik.ZalriNia.Framework.Reflection;
    using EvvaVik.ZalriNia.Framework.Web.Properties;

    #endregion

    /// <summary>
    /// <see cref="MemberInfo"/> 的扩展定义。
    /// </summary>
    internal class ParameterMemberInfo : AttributeMemberInfo<ParameterMemberAttribute>
    {
        #region Fields

        /// <summary>
        /// Chosen once at construction and shared by whole-array conversion and per-element
        /// conversion. It may be null, and every use checks for that before calling it.
        /// </summary>
        private readonly TypeConverter typeConverter;
        /// <summary>
        /// Set only when the member type is an array. It is read only in the array branch of
        /// InitializeTarget, to build empty arrays or arrays filled element by element.
        /// </summary>
        private readonly Type elementType;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterMemberInfo"/> class.
        /// </summary>
        /// <param name="memberInfo">The current member information.</param>
        internal ParameterMemberInfo(MemberInfo memberInfo)
            : base(memberInfo)
        {
            // The attribute's Type, when set, replaces the member's declared type for the
            // converter lookup only. The value is still stored through MemberValueAccessor with
            // the member's real type.
            typeConverter = GetTypeConverter(memberInfo, MemberAttribute.Type ?? MemberValueAccessor.Type);
            if (MemberValueAccessor.Type.IsArray)
            {
                elementType = MemberValueAccessor.Type.GetElementType();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Collects every uploaded file whose form key equals name, ignoring case, so several
        /// inputs sharing one name give several files. It returns null rather than an empty array
        /// when nothing matches, which lets InitializeTarget fall through to form values.
        /// </summary>
        private static HttpPostedFile[] GetFiles(HttpRequest request, String name)
        {
            // 无文件，退出
            if (request.Files.Count == 0)
            {
                return null;
            }
            // Keys are walked by position, so request.Files[i] takes the file at the same
            // position. Looking a file up by name would return only one of several files that
            // share a key.
            String[] allKeys = request.Files.AllKeys;
            List<HttpPostedFile> files = null;
            for (Int32 i = 0; i < allKeys.Length; i++)
            {
                // 比较文件名匹配情况
                if (String.Equals(allKeys[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    // 添加文件
                    if (files == null)
                    {
                        files = new List<HttpPostedFile>();
                    }
                    files.Add(request.Files[i]);
                }
            }
            // 返回文件列表
            return (files == null) ? null : files.ToArray();
        }

        /// <summary>
        /// 获取指定成员对应的类型转换器。
        /// </summary>
        /// <param name="memberInfo">成员信息。</param>
        /// <param name="memberType">成员类型。</param>
        /// <returns>类型转换器</returns>
        private static TypeConverter GetTypeConverter(MemberInfo memberInfo, Type memberType)
        {
            // 先尝试获取 TypeConverterAttribute
            TypeConverterAttribute attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(memberInfo, typeof(TypeConverterAttribute));
            if (attribute != null)
            {
                // A converter named by the attribute wins outright. It is never swapped for the
                // element converter below, even for array members.
                return InstanceCreator.Invoke<TypeConverter>(attribute.ConverterTypeName);
            }
            // 返回当前成员的类型转换器
            TypeConverter converter = TypeExtendedDescriptor.GetConverter(memberType);
            // 如果是数组，但是本身不支持自动转换
            if (memberType.IsArray && memberType != typeof(String[])
                && converter != null
                && !converter.CanConvertFrom(typeof(String[])))
            {
                // 返回其元素的类型转换器
                converter = TypeExtendedDescriptor.GetConverter(memberType.GetElementType());
            }
            // Example: for an Int32[] member whose converter cannot take a String[], the Int32
            // converter is returned here. InitializeTarget then converts each posted string on its
            // own.
            return converter;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// 初始化当前 <see cref="MemberInfo"/> 对应的目标成员信息。
        /// </summary>
        /// <param name="context">提供请求参数的 HTTP 上下文。</param>
        /// <param name="obj">要设置成员值的目标对象。</param>
        internal void InitializeTarget(HttpContext context, Object obj)
        {
            // 获取输入参数
            HttpRequest request = context.Request;
            // ParameterName overrides the member name as the request key. A null or empty
            // ParameterName falls back to the member's own name.
            String name = MemberAttribute.ParameterName;
            if (String.IsNullOrEmpty(name))
            {
                name = MemberValueAccessor.Name;
            }
            // 分数组和单值处理
            Object value;
            // Array members gather every value posted under the name, while scalar members take
            // one value.
            if (MemberValueAccessor.Type.IsArray)
            {
                // 返回文件列表
                Array rawValue = GetFiles(request, name);
                // 返回 Form 值列表
                if (rawValue == null)
                {
                    rawValue = request.Form.GetValues(name);
                }
                // 返回 QueryString 值列表
                if (rawValue == null)
                {
                    // The first source that gives a non-null result wins. Files therefore shadow
                    // form fields, and form fields shadow query string entries with the same name.
                    rawValue = request.QueryString.GetValues(name);
                }
                // 尝试提取值
                if (rawValue == null || rawValue.Length == 0)
                {
                    // 如果没有提取到，且参数提供为必须项，则抛出异常
                    if (MemberAttribute.IsRequired)
                    {
                        throw new ArgumentException(Utility.Format(Resources.Argument_ParameterMemberInfo_ParameterReuired, name), "context");
                    }
                    // An optional array with no values becomes an empty array of the element type
                    // rather than null.
                    value = Array.CreateInstance(elementType, 0);
                }
                else if (MemberValueAccessor.Type.IsInstanceOfType(rawValue))
                {
                    // A String[] from the form assigned to a String[] member, or an
                    // HttpPostedFile[] assigned to an HttpPostedFile[] member, is stored
                    // unchanged.
                    value = rawValue;
                }
                else if (typeConverter != null && typeConverter.CanConvertFrom(rawValue.GetType()))
                {
                    // Reached when the converter accepts the whole raw array at once, for example
                    // one named by a TypeConverterAttribute.
                    value = typeConverter.ConvertFrom(rawValue);
                }
                else
                {
                    // 尝试为每一个数组元素进行转换
                    Array arrayValue = Array.CreateInstance(elementType, rawValue.Length);
                    for (Int32 i = 0; i < rawValue.Length; i++)
                    {
                        Object rawItem = rawValue.GetValue(i);
                        // Null entries are skipped, so that slot keeps the element type's default
                        // value.
                        if (rawItem != null)
                        {
                            Object item = ConvertValueType(rawItem);
                            try
                            {
                                // Array.SetValue throws InvalidCastException when the converted
                                // item does not fit the element type. The exception is rewrapped
                                // with the raw item, the member name and the index.
                                arrayValue.SetValue(item, i);
                            }
                            catch (InvalidCastException ex)
                            {
                                // 转换失败错误
                                throw new ArgumentException(Utility.Format(Resources.Argument_ParameterMemberInfo_InvalidArrayValueType, rawItem, MemberInfo.Name, i), ex);
                            }
                        }
                    }
                    value = arrayValue;
                }
            }
            else
            {
                // 尝试返回一个上传的文件
                value = request.Files[name];
                // 尝试返回一个表单值
                if (value == null)
                {
                    // For a form key posted more than once, the indexer returns the values joined
                    // with commas, so a scalar member sees one combined string.
                    value = request.Form[name];
                }
                // 尝试返回一个查询字符串值
                if (value == null)
                {
                    value = request.QueryString[name];
                }
                // 尝试获取到值
                if (value == null)
                {
                    // 如果没有提取到，且参数提供为必须项，则抛出异常
                    if (MemberAttribute.IsRequired)
                    {
                        throw new ArgumentException(Utility.Format(Resources.Argument_ParameterMemberInfo_ParameterReuired, name), "context");
                    }
                    // An optional value that is absent leaves the member on obj as it was.
                    return;
                }
                value = ConvertValueType(value);
            }
            // 设置目标值
            try
            {
                // An ArgumentException from the setter is rewrapped with the value and the member
                // name.
                MemberValueAccessor.SetValue(obj, value);
            }
            catch (ArgumentException ex)
            {
                throw new ArgumentException(Utility.Format(Resources.Argument_ParameterMemberInfo_InvalidValueType, value, MemberInfo.Name), ex);
            }
        }

        /// <summary>
        /// Returns the value unchanged when it already fits the member type, when there is no
        /// converter, or when the converter cannot read its runtime type. The caller's store then
        /// decides whether the value fits.
        /// </summary>
        private Object ConvertValueType(Object value)
        {
            // 如果原始值与目标值类型匹配，或则没有任何类型转换器，或则原始类型不应该由当前类型转换
            if (MemberValueAccessor.Type.IsInstanceOfType(value) || typeConverter == null || !typeConverter.CanConvertFrom(value.GetType()))
            {
                return value;
            }
            try
            {
                return typeConverter.ConvertFrom(value);
            }
            // 不要隐藏线程中断异常
            catch (ThreadAbortException)
            {
                // Rethrown as is so that the general handler below does not turn a thread abort
                // into ArgumentException.
                throw;
            }
            catch (Exception ex)
            {
                // Any other converter failure, such as "abc" for an Int32 member, becomes an
                // ArgumentException that names the value and the member.
                throw new ArgumentException(Utility.Format(Resources.Argument_ParameterMemberInfo_InvalidValueType, value, MemberInfo.Name), ex);
            }
        }

        #endregion
    }
}
