/*
 * Converts between JSON text and .NET objects through a set of static overloads that all funnel
 * into two private engines. On the read side, strings are wrapped in a StringReader and readers in
 * a JsonReader. The first token is then handed to ReadMember together with a root member info,
 * which holds no type, a target type or an existing bean to fill. ReadStructure then recurses
 * through arrays, objects and literals, and a null creator means a value is parsed only to be
 * skipped. On the write side, every overload wraps the TextWriter in a JsonWriter and calls
 * WriteImpl, which picks literal, raw, bean, dictionary or array output from the requested
 * JsonValueType and the runtime type, recursing for each element. The only shared state is the
 * static default reader settings.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Collections;
using System.Globalization;

using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.Json
{
    /// <summary>
    /// און JSON ע͸.
    /// </summary>
    public static class JsonOperator
    {
        #region static: fields

        /// <summary>
        /// Settings used by UnescapeJsonLiteral only when the caller passes a null culture; the
        /// other overloads hand their settings, possibly null, straight to JsonReader.
        /// </summary>
        private static readonly JsonReaderSettings DefaultReaderSettings = new JsonReaderSettings();

        #endregion

        #region static: methods

        #region string <=> literal

        /// <summary>
        /// ⲿַωʽխתIJĽ.
        /// </summary>
        /// <param name="value">ת֮ǰ.</param>
        /// <returns>ת֮ĽUTF-16롣߿ܰתɽωʽںŻж.</returns>
        public static string EscapeJsonLiteral(string value)
        {
            // The text is read back only after the inner using block has disposed the JsonWriter,
            // so everything it wrote has reached the StringWriter before ToString runs.
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (JsonWriter jsonWriter = new JsonWriter(writer))
                {
                    jsonWriter.WriteLiteral(value);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Same as the string overload, but the object argument binds to the object overload of
        /// JsonWriter.WriteLiteral, so the value's runtime type decides how it is written.
        /// </summary>
        public static string EscapeJsonLiteral(object value)
        {
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (JsonWriter jsonWriter = new JsonWriter(writer))
                {
                    jsonWriter.WriteLiteral(value);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// ⲿַωʽת.
        /// </summary>
        /// <param name="value">ת֮ǰ.</param>
        /// <param name="culture">ʹõĻϢ.</param>
        /// <returns>ת֮.ͨͨӦµתʡԡ</returns>
        public static object UnescapeJsonLiteral(string value, CultureInfo culture)
        {
            // TypeCode.Empty gives the number conversion no target type hint. A fresh settings
            // object is built only when a culture is supplied; otherwise the shared defaults
            // apply.
            return ConvertFromJsonLiteral(value, TypeCode.Empty, culture != null ? new JsonReaderSettings { Culture = culture } : DefaultReaderSettings);
        }

        #endregion

        #region FromString

        /// <summary>
        /// י JSON ת.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <returns>תֵ.ΪIList,IDictionary,IBeanOrJObject֮һ.<see cref="JsonBeanInfo"/></returns>
        /// <exception cref="ArgumentException">תʧܡ</exception>
        public static object FromString(string json)
        {
            // The cast picks the settings overload, because a bare null would be ambiguous between
            // FromString(string, Type) and FromString(string, JsonReaderSettings).
            return FromString(json, (JsonReaderSettings)null);
        }

        /// <summary>
        /// ʹָ ͨ JSON ת.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="settings">תʹõ.Ϊʱ.</param>
        /// <returns>תֵ.ΪIList,IDictionary,IBeanOrJObject֮һ.
        /// JsonֵʡԼַе ׼JSONֱֵӷؽʱֶʼֵΪ JsonUndefinedValue.Value.
        /// <see cref="JsonBeanInfo"/></returns>
        /// <exception cref="ArgumentException">תʧܡ</exception>
        public static object FromString(string json, JsonReaderSettings settings)
        {
            // A null string returns null without creating any reader.
            if (json == null) return null;
            using (StringReader reader = new StringReader(json))
            {
                return Read(reader, settings);
            }
        }
        /// <summary>
        /// ʹָת JSON.
        /// </summary>
        /// <typeparam name="T">תķֵ.</typeparam>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <returns>ʼת.ֻͳӳļȻط Nullֻʹ<see cref="DBNull.Value"/>ֻ<see cref="JavaScriptNull"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T FromString<T>(string json)
        {
            return FromString<T>(json, null);
        }

        /// <summary>
        /// ʹָת JSON.
        /// </summary>
        /// <typeparam name="T">תķֵ.</typeparam>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="settings">תʹõ.Ϊʱ.</param>
        /// <returns>ʼת.ֻͳӳ򼯺ļȻط Nullֻʹ<see cref="DBNull.Value"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T FromString<T>(string json, JsonReaderSettings settings)
        {
            // The Type overload has already checked that a non-null result is an instance of T, so
            // this cast only unboxes or converts the reference.
            return (T)FromString(json, typeof(T), settings);
        }

        /// <summary>
        /// ʹָת JSON.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="type">ֵϸ.Ϊ.</param>
        /// <returns><paramref name="type"/>͵ת.ֻͳӳʱ.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static object FromString(string json, Type type)
        {
            return FromString(json, type, null);
        }

        /// <summary>
        /// ʹָת JSON.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="type">ֵϸ.Ϊ.</param>
        /// <param name="settings">תʹõ.Ϊʱ.</param>
        /// <returns><paramref name="type"/>͵ת.ֻͳӳʱ.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static object FromString(string json, Type type, JsonReaderSettings settings)
        {
            // The type is checked before the json, so a null type throws even when the json is
            // null.
            if (type == null) throw new ArgumentNullException("type");
            if (json == null) return null;
            using (StringReader reader = new StringReader(json))
            {
                // The StringReader is disposed as soon as the whole value has been read.
                return Read(reader, type, settings);
            }
        }

        #endregion

        #region Read

        /// <summary>
        /// ȡ JSON ݲת.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <returns>ֵ.ΪIList,IDictionary,IBeanOrJObject֮һ.
        /// JsonֵʡԼַе ׼JSONֱֵӷؽʱֶʼֵΪ JsonUndefinedValue.Value.
        /// <see cref="JsonBeanInfo"/></returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        public static object Read(TextReader reader)
        {
            // Cast for the same overload disambiguation as in FromString, since Read(TextReader,
            // Type) also exists.
            return Read(reader, (JsonReaderSettings)null);
        }

        /// <summary>
        /// ʹָ ȡ JSON ݲת.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns>ֵ.ΪIList,IDictionary,IBeanOrJObject֮һ.
        /// JsonֵʡԼַе ׼JSONֱֵӷؽʱֶʼֵΪ JsonUndefinedValue.Value.
        /// <see cref="JsonBeanInfo"/></returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        public static object Read(TextReader reader, JsonReaderSettings settings)
        {
            // The JsonReader is disposed when this block exits, whether the read succeeds or
            // throws.
            using (JsonReader jsonReader = new JsonReader(reader, settings, true))
            {
                // When ReadNext finds no token, null is returned. Otherwise the untyped root
                // member info lets the structure readers build their default containers.
                return jsonReader.ReadNext() ? ReadMember(jsonReader, null, new JsonRootMemberInfo()) : null;
            }
        }

        /// <summary>
        /// ʹָ ȡ JSON ݲת.
        /// </summary>
        /// <typeparam name="T">תķֵ.</typeparam>
        /// <param name="reader">Դ.</param>
        /// <returns><typeparamref name="T"/>͵ת.ֻͳӳʱ.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Read<T>(TextReader reader)
        {
            return Read<T>(reader, null);
        }

        /// <summary>
        /// ʹõָ ȡ JSON ݲת.
        /// </summary>
        /// <typeparam name="T">תķֵ.</typeparam>
        /// <param name="reader">Դ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><typeparamref name="T"/>͵ת.ֻͳӳʱ.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static T Read<T>(TextReader reader, JsonReaderSettings settings)
        {
            return (T)Read(reader, typeof(T), settings);
        }

        /// <summary>
        /// ʹָ ȡ JSON ݲת.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <param name="type">ֵϸ.Ϊ.</param>
        /// <returns><paramref name="type"/>͵ת.ֻͳӳʱ.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static object Read(TextReader reader, Type type)
        {
            return Read(reader, type, null);
        }

        /// <summary>
        /// ʹָ ȡ JSON ݲת.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <param name="type">ֵϸ.Ϊ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><paramref name="type"/>͵ת.ֻͳӳʱ.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "OK, For result.")]
        public static object Read(TextReader reader, Type type, JsonReaderSettings settings)
        {
            if (type == null) throw new ArgumentNullException("type");
            using (JsonReader jsonReader = new JsonReader(reader, settings, true))
            {
                // Input with no token yields null without checking against the type.
                if (!jsonReader.ReadNext()) return null;
                // The root member info carrying the type makes the top-level array or object get
                // created as that type where the creator supports it.
                object bean = ReadMember(jsonReader, null, new JsonRootMemberInfo(type));
                if (bean == null) return null;
                // A null result passes through unchecked. Any other result must be assignable to
                // the type, so for example a JSON number read as a class type fails here with a
                // FormatException naming both the expected type and the actual type.
                if (!type.IsInstanceOfType(bean))
                {
                    throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidResultType, type.FullName, bean.GetType().FullName));
                }
                return bean;
            }
        }

        #endregion

        #region Fill

        /// <summary>
        /// ʹ JSON еֵָĶ.
        /// </summary>
        /// <typeparam name="T">Ҫ JSON еֵָ.</typeparam>
        /// <param name="reader">Դ.</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static T Fill<T>(TextReader reader, T bean)
        {
            // With bean typed as T, overload resolution prefers the generic three-argument Fill
            // over the object one, so settings flow through the generic path.
            return Fill(reader, bean, null);
        }

        /// <summary>
        /// ʹø JSON еֵָĶ.
        /// </summary>
        /// <typeparam name="T">Ҫ JSON еֵָ.</typeparam>
        /// <param name="reader">Դ.</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static T Fill<T>(TextReader reader, T bean, JsonReaderSettings settings)
        {
            // The cast to object is required: without it the call would bind back to this same
            // generic method and recurse forever.
            return (T)Fill(reader, (object)bean, settings);
        }
        /// <summary>
        /// ʹ JSON еֵָĶ.
        /// </summary>
        /// <typeparam name="T">Ҫ JSON еֵָ.</typeparam>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static T Fill<T>(string json, T bean)
        {
            // Binds to the generic string overload for the same reason as the reader version.
            return Fill(json, bean, null);
        }

        /// <summary>
        /// ʹø JSON еֵָĶ.
        /// </summary>
        /// <typeparam name="T">Ҫ JSON еֵָ.</typeparam>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static T Fill<T>(string json, T bean, JsonReaderSettings settings)
        {
            // As with the reader overload, the object cast routes to the non-generic
            // implementation instead of recursing.
            return (T)Fill(json, (object)bean, settings);
        }

        /// <summary>
        /// ʹ JSON еֵָĶ.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static object Fill(TextReader reader, object bean)
        {
            return Fill(reader, bean, null);
        }

        /// <summary>
        /// ʹø JSON еֵָĶ.
        /// </summary>
        /// <param name="reader">Դ.</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static object Fill(TextReader reader, object bean, JsonReaderSettings settings)
        {
            // The bean is checked before anything is read.
            if (bean == null) throw new ArgumentNullException("bean");
            using (JsonReader jsonReader = new JsonReader(reader, settings, true))
            {
                // The root member info wraps the existing bean, so top-level object members are
                // set on it. When the reader holds no token, null is returned rather than the
                // bean.
                return jsonReader.ReadNext() ? ReadMember(jsonReader, null, new JsonRootMemberInfo(bean)) : null;
            }
        }

        /// <summary>
        /// ʹ JSON еֵָĶ.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static object Fill(string json, object bean)
        {
            return Fill(json, bean, null);
        }

        /// <summary>
        /// ʹø JSON еֵָĶ.
        /// </summary>
        /// <param name="json">ϵžUTF-16ַ.ҪιŵȽԪء</param>
        /// <param name="bean">ֵָĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns><paramref name="bean"/>.</returns>
        /// <exception cref="EndOfStreamException">ȡ ͨ˵˲סȡ˾.</exception>
        /// <exception cref="ArgumentException">ʽ.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bean"/> null.</exception>
        public static object Fill(string json, object bean, JsonReaderSettings settings)
        {
            if (bean == null) throw new ArgumentNullException("bean");
            // Unlike the reader overload, a null string returns the bean unchanged rather than
            // null.
            if (json == null) return bean;
            using (StringReader reader = new StringReader(json))
            {
                // The StringReader is disposed after Fill has consumed it.
                return Fill(reader, bean, settings);
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// ı¼ JSON
        /// </summary>
        /// <param name="source">ݼĶ.</param>
        /// <returns> JSON ʽ֡ߴܻ¼.</returns>
        /// <exception cref="InvalidCastException"><paramref name="source"/>¼.</exception>
        public static string ToString(object source)
        {
            return ToString(source, null);
        }

        /// <summary>
        /// ʹָı¼ JSON
        /// </summary>
        /// <param name="source">ݼĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <returns> JSON ʽ֡ߴܻ¼.</returns>
        /// <exception cref="InvalidCastException"><paramref name="source"/>¼.</exception>
        public static string ToString(object source, JsonWriterSettings settings)
        {
            // The StringWriter uses the invariant culture as its own format provider; value
            // formatting is left to the JsonWriter and its settings.
            using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Write disposes its JsonWriter before returning, so the complete text is present
                // when ToString is called.
                Write(writer, source, settings);
                return writer.ToString();
            }
        }

        #endregion

        #region Write

        /// <summary>
        /// ı¼ JSON
        /// </summary>
        /// <param name="writer">Ŀꡣ</param>
        /// <param name="source">ݼĶ.</param>
        /// <exception cref="InvalidCastException"><paramref name="source"/>¼.</exception>
        public static void Write(TextWriter writer, object source)
        {
            Write(writer, source, null);
        }

        /// <summary>
        /// ʹָı¼ JSON
        /// </summary>
        /// <param name="writer">Ŀꡣ</param>
        /// <param name="source">ݼĶ.</param>
        /// <param name="settings">յʹõ.Ϊʱ.</param>
        /// <exception cref="InvalidCastException"><paramref name="source"/>¼.</exception>
        public static void Write(TextWriter writer, object source, JsonWriterSettings settings)
        {
            // The JsonWriter is created with the given settings, possibly null, and is disposed
            // after the value is written.
            using (JsonWriter jsonWriter = new JsonWriter(writer, settings))
            {
                // Auto with no format and no POSIX digit count lets WriteImpl choose the JSON form
                // from the runtime type alone.
                WriteImpl(jsonWriter, source, JsonValueType.Auto, null, null);
            }
        }

        /// <summary>
        /// Entry point for code that already holds a JsonWriter and needs to force a value type,
        /// format string or POSIX time precision. It performs no extra checks before WriteImpl.
        /// </summary>
        internal static void Write(JsonWriter writer, object source, JsonValueType valueType, string format, int? posixTimeDecimalDigits)
        {
            WriteImpl(writer, source, valueType, format, posixTimeDecimalDigits);
        }

        #endregion

        #region Read Impl

        /// <summary>
        /// Non-raw members are read normally, with the accessor acting as the structure creator for
        /// nested values. A raw member is consumed through a nested reader over a new buffer and
        /// never converted; the caller receives whatever text the buffer collected as a string.
        /// </summary>
        private static object ReadMember(JsonReader reader, object bean, IJsonMemberAccessor accessor)
        {
            if (!accessor.IsRawValue)
            {
                return ReadStructure(reader, bean, accessor);
            }
            // The buffer is created from the outer reader so that the nested reader continues from
            // the current token.
            JsonReadBuffer buffer = reader.CreateNewBuffer();
            using (JsonReader jsonReader = new JsonReader(reader, (IJsonReadBuffer)buffer, true))
            {
                // A null creator makes ReadStructure walk the whole value, however deeply nested,
                // without building anything, which advances the reader past it while the buffer
                // records it.
                ReadStructure(jsonReader, null, null);
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Dispatches on the current token: '[' starts an array, '{' an object, and -1 marks a
        /// non-special token, which is converted as a literal. Any other special character here,
        /// such as ':' or a stray ']', is a FormatException.
        /// </summary>
        private static object ReadStructure(JsonReader reader, object bean, IJsonStructureCreator creator)
        {
            int specialCharacter = reader.GetSpecialCharacter();
            switch (specialCharacter)
            {
            case '[':
                return ReadArrayStructure(reader, bean, creator);

            case '{':
                return FillObjectStructure(reader, bean, creator);

            case -1:
                // With no creator the literal is skipped and null returned, which is how ignored
                // members and ignored array items are discarded.
                if (creator == null) return null;
                // The creator's underlying type code steers number conversion toward the expected
                // numeric type.
                return ConvertFromJsonLiteral(reader.GetLastSyntaxBlock(), creator.UnderlyingTypeCode, reader.Settings);
            }
            throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidSpecialCharacter, (char)specialCharacter));
        }

        /// <summary>
        /// Two-state parser: isItemEnd is true right after a value, when only ',' or ']' may
        /// follow. When it is false, a ',' or ']' marks an empty slot. For example, [1,,2] gives 1,
        /// null, 2, and [1,] gives 1, null. A leading empty slot adds nothing because itemCount is
        /// still 0, so [,1] gives just 1 and [] stays empty.
        /// </summary>
        private static object ReadArrayStructure(JsonReader reader, object parentBean, IJsonStructureCreator creator)
        {
            // Without a creator, no array is built: items are still parsed so the reader advances,
            // and null is returned.
            JsonArray jsonArray = (creator != null ? creator.CreateArray(parentBean) : null);
            int itemCount = 0;
            bool isItemEnd = false;
            while (reader.ReadNext())
            {
                int specialCharacter = reader.GetSpecialCharacter();
                if (isItemEnd)
                {
                    switch (specialCharacter)
                    {
                    case ',':
                        isItemEnd = false;
                        continue;
                    case ']':
                        if (jsonArray == null) return null;
                        return jsonArray.ToObject();
                    }
                    throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidSpecialCharacter, reader.GetLastSyntaxBlock()));
                }
                switch (specialCharacter)
                {
                case ',':
                case ']':
                    // itemCount counts only real values, not null slots, so it stays 0 until the
                    // first value has been added.
                    if (itemCount > 0 && jsonArray != null)
                    {
                        jsonArray.AddItem(null);
                    }
                    if (specialCharacter == ']')
                    {
                        if (jsonArray == null) return null;
                        return jsonArray.ToObject();
                    }
                    break;

                default:
                    if (jsonArray != null)
                    {
                        // The array's container collection is passed as the parent bean and the
                        // array itself as creator, so nested arrays and objects are built by the
                        // array for its element type.
                        jsonArray.AddItem(ReadStructure(reader, jsonArray.ContainerCollection, jsonArray));
                    }
                    else
                    {
                        // Each item is still fully consumed when the array is being skipped, so
                        // nested brackets stay balanced.
                        ReadStructure(reader, null, null);
                    }
                    isItemEnd = true;
                    ++itemCount;
                    break;
                }
            }
            // Reached when the input ends before the closing ']'.
            throw new FormatException(Resources.Format_JsonOperator_InvalidEnd);
        }

        /// <summary>
        /// Reads key-value pairs into a bean built by the creator. With no creator, or a null bean,
        /// every member is parsed and dropped. Bean info is looked up once per object and reused
        /// for every member name.
        /// </summary>
        private static object FillObjectStructure(JsonReader reader, object parentBean, IJsonStructureCreator creator)
        {
            var culture = reader.Settings.Culture;
            object bean;
            JsonBeanInfo jsonBeanInfo;
            if (creator != null)
            {
                bean = creator.CreateObject(parentBean);
                // A bean with no registered bean info leaves jsonBeanInfo null, which later makes
                // GetJsonMemberAccessor fall back to an anonymous member.
                jsonBeanInfo = (bean != null ? JsonBeanInfoManager.Get(bean) : null);
            }
            else
            {
                bean = null;
                jsonBeanInfo = null;
            }
            bool isItemEnd = false;
            while (reader.ReadNext())
            {
                int specialCharacter = reader.GetSpecialCharacter();
                if (isItemEnd)
                {
                    switch (specialCharacter)
                    {
                    case ',':
                        isItemEnd = false;
                        continue;
                    case '}':
                        return bean;
                    }
                    throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidSpecialCharacter, reader.GetLastSyntaxBlock()));
                }
                switch (specialCharacter)
                {
                // A non-special token where a member may start is taken as the member name.
                case -1:
                    object name;
                    if (bean != null)
                    {
                        // The name is decoded only when there is a bean to set it on. A key that
                        // converts to null becomes the string "null".
                        name = UnescapeJsonLiteral(reader.GetLastSyntaxBlock(), culture) ?? "null";
                    }
                    else
                    {
                        name = null;
                    }
                    if (!reader.ReadNext())
                    {
                        throw new FormatException(Resources.Format_JsonOperator_InvalidEnd);
                    }
                    // Each name must be followed by ':' and then by a value token; end of input at
                    // either point is a FormatException.
                    if (reader.GetSpecialCharacter() != ':')
                    {
                        throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidSpecialCharacter, reader.GetLastSyntaxBlock()));
                    }
                    if (!reader.ReadNext())
                    {
                        throw new FormatException(Resources.Format_JsonOperator_InvalidEnd);
                    }
                    int context = reader.GetSpecialCharacter();
                    switch (context)
                    {
                    // A ',' right after the colon, as in {"a":,"b":1}, is taken as a member with
                    // no value: nothing is set and the next token is read as a new name.
                    case ',':
                        break;
                    // A '}' right after the colon likewise ends the object with the member left
                    // unset.
                    case '}':
                        return bean;
                    default:
                        {
                            // A member the bean info does not know yields a null accessor, so its
                            // value is skipped rather than rejected.
                            IJsonMemberAccessor accessor = (bean != null ? GetJsonMemberAccessor(jsonBeanInfo, name) : null);
                            if (accessor != null)
                            {
                                object value = ReadMember(reader, bean, accessor);
                                try
                                {
                                    // The culture is passed so the accessor can convert the read
                                    // value to the member's type.
                                    accessor.SetValue(bean, value, culture);
                                }
                                catch (Exception ex)
                                {
                                    // Any exception from the setter is wrapped in a
                                    // FormatException naming the bean type and member, with the
                                    // original kept as the inner exception.
                                    throw new FormatException(Utility.Format(Resources.Argument_JsonOperator_CannotSetValue, bean.GetType().FullName, accessor.Name), ex);
                                }
                            }
                            else
                            {
                                ReadStructure(reader, null, null);
                            }
                            isItemEnd = true;
                            break;
                        }
                    }
                    break;

                // A stray comma where a name is expected is ignored, so {,"a":1} parses.
                case ',':
                    break;

                // Accepted both for {} and after a trailing comma, as in {"a":1,}.
                case '}':
                    return bean;

                default:
                    // Any other special character in name position, such as '[' or ':', is
                    // rejected.
                    throw new FormatException(Utility.Format(Resources.Format_JsonOperator_InvalidSpecialCharacter, (char)specialCharacter));
                }
            }
            throw new FormatException(Resources.Format_JsonOperator_InvalidEnd);
        }

        /// <summary>
        /// Tries constant, then string, then number conversion, and returns the first that
        /// succeeds; a literal none of them accepts throws a FormatException quoting it.
        /// </summary>
        private static object ConvertFromJsonLiteral(string value, TypeCode underlyingTypeCode, JsonReaderSettings settings)
        {
            object result;
            if (JsonUtility.TryConvertFromConstantLiteral(value, out result)) return result;

            var culture = settings.Culture;
            if (JsonUtility.TryConvertFromStringLiteral(value, culture, out result)) return result;
            if (JsonUtility.TryConvertFromNumberLiteral(value, culture, underlyingTypeCode, settings.FloatValueType, out result)) return result;
            throw new FormatException(Utility.Format(Resources.Format_JsonReader_NotSupportedValue, value));
        }

        /// <summary>
        /// A missing bean info gives an anonymous member for any name. Otherwise the name's string
        /// form is looked up, and that lookup may return null for unknown members.
        /// </summary>
        private static IJsonMemberAccessor GetJsonMemberAccessor(JsonBeanInfo jsonBeanInfo, object name)
        {
            if (jsonBeanInfo == null) return new JsonAnonymousMemberInfo(name);
            return jsonBeanInfo.GetJsonMemberInfo(name.ToString());
        }

        #endregion

        #region Write Impl

        /// <summary>
        /// Decides the JSON form in a fixed order. Null is always written as a null literal. Raw,
        /// or Auto with an IJsonRawValue, writes the value's ToString unchanged. Auto then handles
        /// strings, format strings and POSIX DateTime values, and the explicit scalar types write
        /// directly. Bean info or a dictionary gives an object, other enumerables give an object or
        /// an array, and anything left is a plain literal under Auto or an InvalidCastException
        /// otherwise.
        /// </summary>
        private static void WriteImpl(JsonWriter writer, object source, JsonValueType valueType, string format, int? posixTimeDecimalDigits)
        {
            if (source == null)
            {
                writer.WriteNullLiteral();
                return;
            }
            if (valueType == JsonValueType.Raw || (valueType == JsonValueType.Auto && (source is IJsonRawValue)))
            {
                writer.WriteRawValue(source.ToString());
                return;
            }
            switch (valueType)
            {
            case JsonValueType.Auto:
                {
                    string s;
                    // Strings are checked first under Auto, so they are never treated as character
                    // enumerables.
                    if ((s = (source as string)) != null)
                    {
                        writer.WriteLiteral(s);
                        return;
                    }
                    // A format string under Auto forces string output for any value type, ahead of
                    // the POSIX time check.
                    if (format != null)
                    {
                        writer.WriteStringLiteral(source, format);
                        return;
                    }
                    // The POSIX path applies only to DateTime values; the boxed DateTime unboxes
                    // directly to DateTime?.
                    if (posixTimeDecimalDigits != null && source is DateTime)
                    {
                        writer.WritePosixTimeLiteral((DateTime?)source, posixTimeDecimalDigits.Value);
                        return;
                    }
                    break;
                }

            case JsonValueType.Boolean:
                writer.WriteBooleanLiteral(source);
                return;

            case JsonValueType.Number:
                // With no digit count given, the number writer receives 0.
                writer.WriteNumberLiteral(source, posixTimeDecimalDigits ?? 0);
                return;

            case JsonValueType.String:
                writer.WriteStringLiteral(source, format);
                return;

            }
            // Arrays are excluded here, so with JsonValueType.Array a dictionary goes through the
            // enumerable path below.
            if (valueType == JsonValueType.Auto || valueType == JsonValueType.Object)
            {
                // Bean info is checked before IDictionary, so a registered type that also
                // implements IDictionary is saved through its bean info.
                JsonBeanInfo jsonBeanInfo = JsonBeanInfoManager.Get(source);
                if (jsonBeanInfo != null)
                {
                    jsonBeanInfo.Save(writer, source);
                    return;
                }
                IDictionary dictionary = source as IDictionary;
                if (dictionary != null)
                {
                    WriteObjectStructure(writer, dictionary.GetEnumerator());
                    return;
                }
            }
            IEnumerable enumerable = (source as IEnumerable);
            if (enumerable != null)
            {
                // A single enumerator is taken and reused by whichever branch writes, so the
                // sequence is enumerated once.
                IEnumerator enumerator = enumerable.GetEnumerator();
                if (valueType == JsonValueType.Auto || valueType == JsonValueType.Object)
                {
                    // Catches enumerables that are not IDictionary but yield key-value entries,
                    // writing them as an object under Auto or Object.
                    var dictionaryPair = enumerator as IDictionaryEnumerator;
                    if (dictionaryPair != null)
                    {
                        WriteObjectStructure(writer, dictionaryPair);
                        return;
                    }
                }
                // With Array, a string is not caught earlier, so "ab" is written as an array of
                // its two characters.
                if (valueType == JsonValueType.Auto || valueType == JsonValueType.Array)
                {
                    WriteArrayStructure(writer, enumerator);
                    return;
                }
            }
            // Auto falls back to a literal for scalars such as numbers and booleans.
            if (valueType == JsonValueType.Auto)
            {
                writer.WriteLiteral(source);
                return;
            }
            // Reached when the requested type does not fit the value, for example Object or Array
            // for a plain integer.
            throw new InvalidCastException(Resources.InvalidCast_JsonOperator_InvalidValueType);
        }

        private static void WriteArrayStructure(JsonWriter writer, IEnumerator enumerator)
        {
            writer.WriteBeginArrayLiteral();
            while (enumerator.MoveNext())
            {
                // Elements are always written as Auto with no format or POSIX digits, so those
                // options never carry into nested values.
                WriteImpl(writer, enumerator.Current, JsonValueType.Auto, null, null);
            }
            writer.WriteEndArrayLiteral();
        }

        private static void WriteObjectStructure(JsonWriter writer, IDictionaryEnumerator enumerator)
        {
            writer.WriteBeginObjectLiteral();
            while (enumerator.MoveNext())
            {
                // Property names come from each key's ToString, so a key such as the integer 5 is
                // written as "5".
                writer.WritePropertyName(enumerator.Key.ToString());
                WriteImpl(writer, enumerator.Value, JsonValueType.Auto, null, null);
            }
            writer.WriteEndObjectLiteral();
        }

        #endregion

        #endregion
    }
}
