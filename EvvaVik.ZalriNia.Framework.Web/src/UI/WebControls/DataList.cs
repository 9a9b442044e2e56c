using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// Extends the base class that bulids a list of elements from a data source.
	/// </summary>
	[WebDescription("Description_DataList"), ControlInitializerTarget]
	public class DataList : System.Web.UI.WebControls.DataList
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DataList"/> class.
		/// </summary>
		public DataList()
		{
			// Applies externally configured property values before markup or code can set them.
			ControlInitializer.ApplyProperties(this);
		}
	}
}
