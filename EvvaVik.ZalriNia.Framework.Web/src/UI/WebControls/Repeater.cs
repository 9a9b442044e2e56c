using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// 为网页建立一个自定义模板窗体。
	/// </summary>
	[ControlInitializerTarget,
	WebDescription("Description_Repeater")]
	public class Repeater : System.Web.UI.WebControls.Repeater
	{
		private const string HideIfEmptyKey = "HideIfEmpty";

		/// <overloads>更新 <see cref="Repeater"/> 控件的新实例。</overloads>
		/// <summary>
		/// 用默认值初始化 <see cref="Repeater"/> 控件的新实例。
		/// </summary>
		public Repeater()
		{
			// Applies shared default property values registered for this repeater type.
			ControlInitializer.ApplyProperties(this);
		}
		
		/// <summary>
		/// 获取或设置一个值，该值指示当数据源为空时是否不显示（空白的 <see cref="Repeater"/>）。
		/// </summary>
		/// <remarks>默认为 <c>false</c>。</remarks>
		[DefaultValue(false),
		WebCategory("Appearance"),
		WebDescription("Description_GridView_HideIfEmpty"),
		Themeable(false)]
		public virtual bool HideIfEmpty
		{
			get
			{
				return (bool)(ViewState[HideIfEmptyKey] ?? false);
			}
			set
			{
				ViewState[HideIfEmptyKey] = value;
			}
		}
		
		/// <summary>
		/// 返回 <see cref="DataSourceID"/> 所标识的数据控件检索的数据。
		/// </summary>
		/// <returns><see cref="DataSourceID"/> 所标识的数据控件检索的数据；否则为
		///		<c>空</c>。</returns>
		protected override IEnumerable GetData()
		{
			IEnumerable data = base.GetData();
			if (!HideIfEmpty)
			{
				return data;
			}
			if (data == null)
			{
				return null;
			}
			// Only the first element is read to test for emptiness, and the enumerator is not
			// disposed.
			IEnumerator enumerator = data.GetEnumerator();
			if (!enumerator.MoveNext())
			{
				// Returning null for an empty source binds no data and so renders no header or
				// footer templates either.
				return null;
			}
			// The rest of a forward-only source is read through the same enumerator, with the
			// first element put back in front.
			return Resume(enumerator);
		}

		private static IEnumerable Resume(IEnumerator enumerator)
		{
			do
			{
				yield return enumerator.Current;
			}
			while (enumerator.MoveNext());
		}
	}
}
