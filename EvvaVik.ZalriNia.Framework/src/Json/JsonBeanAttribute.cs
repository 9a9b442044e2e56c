using System;

namespace EvvaVik.ZalriNia.Framework.Json
{
	/// <summary>
	/// 链接类或结构的属性。该信息与JSON对象一对一对应。
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public sealed class JsonBeanAttribute : Attribute
	{
		#region Construction

		/// <summary>
		/// 初始化 <see cref="JsonBeanAttribute"/> 类的新实例。
		/// </summary>
		public JsonBeanAttribute()
		{
		}

		#endregion
	}
}
