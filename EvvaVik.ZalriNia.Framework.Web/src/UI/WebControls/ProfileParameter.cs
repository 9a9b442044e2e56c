using System;
using System.Web;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示从 ASP.NET 配置文件中检索参数值时使用的参数。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_ProfileParameter")]
	public class ProfileParameter : System.Web.UI.WebControls.ProfileParameter
	{
		/// <overloads>更新 <see cref="ProfileParameter"/> 类的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="ProfileParameter"/> 类的新实例。
		/// </summary>
		public ProfileParameter()
		{
			// Applies shared default property values registered for this type, so markup-declared
			// and code-created instances start alike.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="ProfileParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name">参数的名称。</param>
		/// <param name="propertyName"><see cref="P:System.Web.UI.WebControls.ProfileParameter.PropertyName"/>.</param>
		public ProfileParameter(string name, string propertyName)
			: base(name, propertyName)
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="ProfileParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name"><see cref="P:System.Web.UI.WebControls.Parameter.Name"/> 属性。</param>
		/// <param name="type"><see cref="P:System.Web.UI.WebControls.Parameter.Type"/> 属性。</param>
		/// <param name="propertyName"><see cref="P:System.Web.UI.WebControls.ProfileParameter.PropertyName"/> 属性。</param>
		public ProfileParameter(string name, TypeCode type, string propertyName)
			: base(name, type, propertyName)
		{
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="ProfileParameter"/> 类的新实例。
		/// </summary>
		/// <param name="original">一个现有的 <see cref="ProfileParameter"/>\<see cref="System.Web.UI.WebControls.ProfileParameter"/> 实例，用于初始化新实例。</param>
		public ProfileParameter(ProfileParameter original)
			: base(original)
		{
			// Called after the base copy constructor, so configured defaults can overwrite values
			// copied from the original.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 创建 <see cref="ProfileParameter"/> 对象的副本。
		/// </summary>
		/// <remarks>主要用于内部和工具 API 中。生成对象的副本时将调用该方法。</remarks>
		/// <returns>引用，指向调用了它的 <see cref="ProfileParameter"/> 对象的副本。</returns>
		protected override Parameter Clone()
		{
			// Clone must return this subclass so copies keep the framework type and its defaults.
			return new ProfileParameter(this);
		}
	}
}
