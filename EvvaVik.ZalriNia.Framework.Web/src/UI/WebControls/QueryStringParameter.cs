using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示从 HTTP 查询字符串检索参数值时使用的参数。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_QueryStringParameter")]
	public class QueryStringParameter : System.Web.UI.WebControls.QueryStringParameter
	{
		/// <overloads>更新 <see cref="QueryStringParameter"/> 类的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="QueryStringParameter"/> 类的新实例。
		/// </summary>
		public QueryStringParameter()
		{
			// Applies shared default property values registered for this type, so markup-declared
			// and code-created instances start alike.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="QueryStringParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name">参数的名称。</param>
		/// <param name="queryStringField">包含参数值的 URL 的查询字符串部分中的参数名。</param>
		public QueryStringParameter(string name, string queryStringField)
			: base(name, queryStringField)
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="QueryStringParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name"><see cref="P:System.Web.UI.WebControls.Parameter.Name"/> 属性</param>
		/// <param name="type"><see cref="P:System.Web.UI.WebControls.Parameter.Type"/> 属性</param>
		/// <param name="queryStringField"><see cref="P:System.Web.UI.WebControls.QueryStringParameter.QueryStringField"/> 属性</param>
		public QueryStringParameter(string name, TypeCode type, string queryStringField)
			: base(name, type, queryStringField)
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="QueryStringParameter"/> 类的新实例。
		/// </summary>
		/// <param name="original">一个现有的 <see cref="QueryStringParameter"/>\<see cref="System.Web.UI.WebControls.QueryStringParameter"/> 实例，用于初始化新实例。</param>
		public QueryStringParameter(QueryStringParameter original)
			: base(original)
		{
			// Called after the base copy constructor, so configured defaults can overwrite values
			// copied from the original.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 创建 <see cref="QueryStringParameter"/> 对象的副本。
		/// </summary>
		/// <remarks>主要用于内部和工具 API 中。生成对象的副本时将调用该方法。</remarks>
		/// <returns>引用，指向调用了它的 <see cref="QueryStringParameter"/> 对象的副本。</returns>
		protected override Parameter Clone()
		{
			// Clone must return this subclass so copies keep the framework type and its defaults.
			return new QueryStringParameter(this);
		}
	}
}
