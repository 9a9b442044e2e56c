using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Reflection;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 表示从页面或 UserControl 成员中检索参数值时使用的参数。
	/// </summary>
	[DefaultProperty("MemberName"),
	ControlInitializerTarget,
	WebDescription("Description_PageMemberParameter")]
	public class PageMemberParameter : Parameter
	{
		private const string MemberNameKey = "MemberName";
		
		/// <overloads>更新 <see cref="PageMemberParameter"/> 类的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="PageMemberParameter"/> 类的新实例。
		/// </summary>
		public PageMemberParameter()
		{
			// Applies shared default property values registered for this type; each constructor
			// does this so every overload starts from the same defaults.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 更新 <see cref="PageMemberParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name">参数的名称。</param>
		/// <param name="memberName">页面或 UserControl 的成员的名称。</param>
		public PageMemberParameter(string name, string memberName)
			: base(name)
		{
			ControlInitializer.ApplyProperties(this);
			
			// Set after ApplyProperties so the explicit member name wins over any configured
			// default.
			this.MemberName = memberName;
		}
		
		/// <summary>
		/// 更新 <see cref="PageMemberParameter"/> 类的新实例。
		/// </summary>
		/// <param name="name">参数的名称。</param>
		/// <param name="type">与此参数对应的指定数据库类型。则该默认值为<see cref="T:System.TypeCode"/>.<see cref="F:System.TypeCode.String"/>。</param>
		/// <param name="memberName">页面或 UserControl 的成员的名称。</param>
		public PageMemberParameter(string name, TypeCode type, string memberName)
			: base(name, type)
		{
			ControlInitializer.ApplyProperties(this);

			this.MemberName = memberName;
		}
		
		/// <summary>
		/// 更新 <see cref="PageMemberParameter"/> 类的新实例。
		/// </summary>
		/// <param name="original">一个现有的 <see cref="PageMemberParameter"/>\<see cref="Parameter"/> 的实例，用于初始化新实例。</param>
		/// <exception cref="T:System.ArgumentNullException"><paramref name="original"/> 为空。</exception>
		public PageMemberParameter(PageMemberParameter original)
			: base(original)
		{
			// The base constructor has already run by this point, so this check only guards the
			// copy of MemberName below.
			if (original == null)
			{
				throw new ArgumentNullException("original");
			}
		
			ControlInitializer.ApplyProperties(this);
			
			// MemberName is copied by hand because it is kept in this class's own ViewState key.
			this.MemberName = original.MemberName;
		}
		
		/// <summary>
		/// 获取或设置页面或 UserControl 的成员的名称。
		/// </summary>
		/// <returns>页面或 UserControl 的成员的名称。</returns>
		[Bindable(true),
		WebCategory("Appearance"),
		DefaultValue(""),
		WebDescription("Description_MemberName"),
		Themeable(false)]
		public string MemberName
		{
			get
			{
				return (ViewState[MemberNameKey] as string) ?? string.Empty;
			}
			set
			{
				// Only a real change is stored and raises OnParameterChanged, so assigning the
				// same name does not make data-bound controls reload.
				if (this.MemberName != value)
				{
					ViewState[MemberNameKey] = value;
					OnParameterChanged();
				}
			}
		}
		
		/// <summary>
		/// 创建 <see cref="PageMemberParameter"/> 对象的副本。
		/// </summary>
		/// <remarks>主要用于内部和工具 API 中。生成对象的副本时将调用该方法。</remarks>
		/// <returns>引用，指向调用了它的 <see cref="PageMemberParameter"/> 对象的副本。</returns>
		protected override Parameter Clone()
		{
			return new PageMemberParameter(this);
		}
		
		/// <summary>
		/// 在控件检索它的值时，计算由参数表示的值。
		/// </summary>
		/// <remarks>主要用于内部和工具 API 中。</remarks>
		/// <param name="context">当前控件的 <see cref="HttpContext"/>。</param>
		/// <param name="control">正在计算参数的控件。</param>
		/// <returns>返回参数的值；否则返回 <c>空</c>。</returns>
		protected override object Evaluate(HttpContext context, Control control)
		{
			if (context == null || context.Request == null)
			{
				return null;
			}
            
			// Reads ViewState directly rather than MemberName, so a name that was never set yields
			// null instead of an empty member name.
			string memberName = ViewState[MemberNameKey] as string;
			if (memberName == null)
			{
				return null;
			}
            
			// Only page handlers are resolved; for any other handler the parameter evaluates to
			// null.
			Page page = context.CurrentHandler as Page;
			if (page == null)
			{
				return null;
			}
            
			// The member is looked up on the type returned by WebUtility.GetPageType, not directly
			// on the runtime page type.
			Type pageType = WebUtility.GetPageType(page.GetType());
			return MemberBinder.GetValue(page, memberName, pageType, MemberAccessLevel.Instance);
		}
	}
}
