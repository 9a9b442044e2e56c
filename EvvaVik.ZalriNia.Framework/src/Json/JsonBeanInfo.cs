/*
 * Describes a type marked with JsonBeanAttribute as an ordered, read-only map from JSON name to
 * JsonMemberInfo, built once from the fields and properties that carry JsonMemberAttribute. Save
 * writes an instance as one JSON object, handing each entry in map order to JsonMemberInfo.Save.
 * GetJsonMemberInfo looks up a member by JSON name. The constructor rejects a type without the
 * attribute, and it rejects two members with the same JSON name only when they come from the same
 * declaring type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Properties;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Json
{
	/// <summary>
	/// 装载 <see cref="Type"/> 的值的类。
	/// </summary>
	[DebuggerDisplay("\\{Type = {type.FullName}\\}")]
	public class JsonBeanInfo
	{
		/// <summary>
		/// Exposed unchanged through the Type property and shown in the debugger display.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Type type;
		/// <summary>
		/// Read-only view shared by MemberInfos, Save and GetJsonMemberInfo; it is filled only in
		/// the constructor.
		/// </summary>
		private readonly IDictionary<string, JsonMemberInfo> memberInfos;

		#region Construction

		internal JsonBeanInfo(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			this.type = type;
			// A missing attribute is a declaration error here, not a null result;
			// JsonBeanInfoManager tests for the attribute before it constructs this class.
			var attribute = (JsonBeanAttribute)Attribute.GetCustomAttribute(type, typeof(JsonBeanAttribute));
			if (attribute == null)
			{
				throw new TypeDeclarationException(Resources.TypeDeclaration_JsonBeanInfo_JsonBeanAttributeNotFound, type);
			}

			// Ordered, so Save emits members in the order MemberFinder yields them.
			var memberInfos = new OrderedDictionary<string, JsonMemberInfo>();
			foreach (var memberInfo in MemberFinder.FindAllByAttribute(type, typeof(JsonMemberAttribute), MemberTypes.Field | MemberTypes.Property))
			{
				var newItem = new JsonMemberInfo(memberInfo);
				JsonMemberInfo oldItem;
				// When a JSON name is already taken, declaring types decide: the same declaring
				// type means a real clash and throws, while a different one (for example a base
				// and a derived class) lets the later member replace the earlier.
				if (memberInfos.TryGetValue(newItem.Name, out oldItem))
				{
					if (object.Equals(oldItem.MemberInfo.DeclaringType, memberInfo.DeclaringType))
					{
						throw new TypeDeclarationException(String.Format(CultureInfo.CurrentCulture, Resources.TypeDeclaration_JsonBeanInfo_DuplicatedMemberName, memberInfo.DeclaringType.FullName, newItem.Name), memberInfo.DeclaringType);
					}

					// Removing first lets the Add below store the replacing member under the name
					// already in use.
					memberInfos.Remove(newItem.Name);
				}

				memberInfos.Add(newItem.Name, newItem);
			}
			// Only the read-only view is kept, so the map cannot change after construction.
			this.memberInfos = memberInfos.AsReadOnly();
		}

		#endregion

		#region Properties

		/// <summary>
		/// 获取此 <see cref="JsonBeanInfo"/> 装载的类。
		/// </summary>
		/// <value>此 <see cref="JsonBeanInfo"/> 装载的类。</value>
		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
		public virtual Type Type
		{
			get { return this.type; }
		}

		/// <summary>
		/// 获取类的元素数据。
		/// </summary>
		/// <value>类的元素数据。</value>
		public virtual ICollection<JsonMemberInfo> MemberInfos
		{
			get { return this.memberInfos.Values; }
		}

		#endregion

		#region Operations

		/// <summary>
		/// 将特定对象的此 <see cref="JsonBeanInfo"/> 描述的属性序列化为 JSON 对象。
		/// </summary>
		/// <param name="jsonWriter">要保存到的流。</param>
		/// <param name="bean">要序列化的对象。</param>
		/// <exception cref="ArgumentNullException"><paramref name="jsonWriter"/> 或 <paramref name="bean"/> 为 <c>null</c>。</exception>
		/// <exception cref="ArgumentException"><paramref name="bean"/> 的类型与 <see cref="Type"/> 不兼容。</exception>
		public virtual void Save(JsonWriter jsonWriter, object bean)
		{
			jsonWriter.WriteBeginObjectLiteral();
			// Each member writes its own property name and value, or nothing when HideIfNull
			// applies to a null value.
			foreach (var memberInfo in this.memberInfos.Values)
			{
				memberInfo.Save(jsonWriter, bean);
			}
			jsonWriter.WriteEndObjectLiteral();
		}

		internal JsonMemberInfo GetJsonMemberInfo(string name)
		{
			JsonMemberInfo result;
			// An unknown name yields null rather than an exception, so callers must test the
			// result.
			if (!this.memberInfos.TryGetValue(name, out result))
			{
				return null;
			}

			return result;
		}

		#endregion
	}
}
