using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web.UI;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
	/// <summary>
	/// Extends the base class that represents a drop-down list box on a Web Forms page.
	/// </summary>
	[ControlInitializerTarget, WebDescription("Description_DropDownList")]
	public class DropDownList : System.Web.UI.WebControls.DropDownList
	{
		/// <summary>
		/// Specifies whether an event is raised on the client side if none of validators assigned to the control are available.
		/// </summary>
		private const string RaiseEventWithIsNotValidKey = "RaiseEventWithIsNotValid";

		/// <summary>
		/// Specifies whether the static elements should be saved during the server-side binding.
		/// </summary>
		/// <remarks>
		/// When this property is set as False, the static elements are cleaned only if data are binded - "AppendDataBoundItems" must be False in this case.
		/// </remarks>
		private const string KeepStaticItemsKey = "KeepStaticItems";

		/// <summary>
		/// Specifies whether a postbacked value should be stored during the data-bound mode.
		/// </summary>
		/// <remarks>
		/// This setting can also be used when postbacked data come from a data source.
		/// </remarks>
		private const string AppendUnknownValueKey = "AppendUnknownValue";

		/// <summary>
		/// Specifies a character string replacing the value of the <see cref="ListControl.DataTextFormatString"/> property for postbacked data when the "AppendUnknownValue" property is True.
		/// </summary>
		private const string UnknownTextFormatKey = "UnknownTextFormat";

		/// <summary>
		/// Specifies whether the first element should be added to a drop-down list.
		/// </summary>
		private const string AppendFirstItemKey = "AppendFirstItem";

		/// <summary>
		/// Specifies values for a non-data-bound (static) element.
		/// </summary>
		private const string FirstValueKey = "FirstValue";

		/// <summary>
		/// Specifies a static element text that is displayed in the control.
		/// </summary>
		private const string FirstTextKey = "FirstText";

		/// <summary>
		/// Specifies whether the empty value is returned instead of a space when a selected element value is equal to a space.
		/// </summary>
		private const string IdentifySpaceWithEmptyKey = "IdentifySpaceWithEmpty";

		/// <summary>
		/// Specifies whether to save first spaces or other spaces when rendering text.
		/// </summary>
		private const string KeepSpaceKey = "KeepSpace";

		/// <summary>
		/// Specifies whether the rendered text should be encoded.
		/// </summary>
		private const string HtmlEncodeKey = "HtmlEncode";

		/// <summary>
		/// Specifies a client-side event (the "onchange" attribute) called when the <see cref="ListControl.SelectedIndex"/> changing or postback occurs.
		/// </summary>
		private const string OnClientChangeKey = "onchange";

		/// <summary>
		/// Sets the data-bound mode for the control.
		/// </summary>
		private const string DataBoundModeKey = "DataBoundMode";

		/// <summary>
		/// The value of the selected element is stored for the <see cref="System.Web.UI.WebControls.ListControl.SelectedIndex"/> property.
		/// </summary>
		private string selectedValue;

		/// <summary>
		/// Static elements are stored here.
		/// </summary>
		private System.Web.UI.WebControls.ListItem[] staticItems;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:EvvaVik.ZalriNia.Framework.Web.UI.WebControls.DropDownList"/> class.
		/// </summary>
		public DropDownList()
		{
			// Applies externally configured property values before markup or code can set them.
			ControlInitializer.ApplyProperties(this);
		}

		/// <summary>
		/// Gets or sets the string that specifies the display format for the data-bound values.
		/// </summary>
		/// <value>
		/// The data text format string.
		/// </value>
		[Localizable(true)]
		public override string DataTextFormatString
		{
			get
			{
				return base.DataTextFormatString;
			}

			set
			{
				base.DataTextFormatString = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to raise an event on the client side if the encapsulated server control is not available.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if an event must be raised; otherwise, <c>false</c>.
		/// </value>
		[DefaultValue(true), WebCategory("Behavior"), Themeable(false), WebDescription("Description_RaiseEventWithIsNotValid")]
		public virtual bool RaiseEventWithIsNotValid
		{
			get
			{
				return (bool)(ViewState[RaiseEventWithIsNotValidKey] ?? true);
			}

			set
			{
				ViewState[RaiseEventWithIsNotValidKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets the selected item's index in a list control.
		/// </summary>
		/// <value>
		/// The selected (query) item's index by value.
		/// </value>
		public override int SelectedIndex
		{
			get
			{
				return base.SelectedIndex;
			}

			set
			{
				// Selection by index makes the cached value stale, so the cache is dropped and the
				// getter falls back to the base value.
				base.SelectedIndex = value;

				// Selected item has been changed, so reset the selected value

				selectedValue = null;
			}
		}

		/// <summary>
		/// Gets or sets the value of the selected item by selecting the item in the list control.
		/// </summary>
		/// <value>
		/// The query row identifier.
		/// </value>
		public override string SelectedValue
		{
			get
			{
				// Even if data were cleared after data binding, some list items reselected by value may have been dropped

				return (selectedValue == null) ? base.SelectedValue : selectedValue;
			}

			set
			{
				// Example: with IdentifySpaceWithEmpty on, "   " becomes "", while "" and null
				// pass through unchanged.
				if (IdentifySpaceWithEmpty && !string.IsNullOrEmpty(value) && (value.Trim().Length == 0))
				{
					value = string.Empty;
				}

				// Only after a data binding has recorded the mode; the mode says whether a first
				// item sits at index 0, so the unknown value is placed after it.
				if (AppendUnknownValue && (value != null) && (ViewState[DataBoundModeKey] != null))
				{
					EnsureValueInItems(value, (bool)ViewState[DataBoundModeKey]);
				}

				base.SelectedValue = value;

				// The value is cached as given even when no item matches, so it survives a later
				// data binding.
				selectedValue = value;
			}
		}

		/// <summary>
		/// By default, a drop-down list is cleaned before binding (custom contents are cleaned). You can suppress this behavior: when you select this option, user contents are saved (like in a template), and contents are supplemented with data upon binding.
		/// </summary>
		/// <value><c>true</c> if static items should be appended; <c>false</c> (default) otherwise.</value>
		[DefaultValue(false), WebCategory("Data"), WebDescription("Description_KeepStaticItems"), Themeable(false)]
		public virtual bool KeepStaticItems
		{
			get
			{
				return (bool)(ViewState[KeepStaticItemsKey] ?? false);
			}

			set
			{
				ViewState[KeepStaticItemsKey] = value;
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the incoming data are added to a drop-down list.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the incoming data are added; otherwise, <c>false</c>.
		/// </value>
		[WebDescription("Description_AppendUnknownValue"), WebCategory("Data"), Themeable(false), DefaultValue(false)]
		public virtual bool AppendUnknownValue
		{
			get
			{
				return (bool)(ViewState[AppendUnknownValueKey] ?? false);
			}

			set
			{
				ViewState[AppendUnknownValueKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets the text display format for the incoming data.
		/// </summary>
		/// <remarks>
		/// This format is used only when processing the postback when <see cref="AppendUnknownValue"/> is True.
		/// </remarks>
		[WebDescription("Description_UnknownTextFormat"), WebCategory("Data"), Localizable(true), Themeable(false), DefaultValue("")]
		public virtual string UnknownTextFormat
		{
			get
			{
				return (string)(ViewState[UnknownTextFormatKey] ?? string.Empty);
			}

			set
			{
				ViewState[UnknownTextFormatKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a list item should be added at the beginning of a drop-down list.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if a list item should be added at the beginning of a drop-down list; otherwise, <c>false</c>.
		/// </value>
		[DefaultValue(false), WebCategory("Data"), Themeable(false), WebDescription("Description_AppendFirstItem")]
		public virtual bool AppendFirstItem
		{
			get
			{
				return (bool)(ViewState[AppendFirstItemKey] ?? false);
			}

			set
			{
				ViewState[AppendFirstItemKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets the value for a non-data-bound element.
		/// </summary>
		/// <value>
		/// The value of the non-data-bound element.
		/// </value>
		/// <remarks>
		/// The text is shown with helps of the <see cref="FirstText"/> property. The <see cref="AppendFirstItem"/> property value must be True for this element to be shown.
		/// </remarks>
		[WebDescription("Description_FirstValue"), WebCategory("Data"), Themeable(false), DefaultValue("")]
		public virtual string FirstValue
		{
			get
			{
				return (string)(ViewState[FirstValueKey] ?? string.Empty);
			}

			set
			{
				ViewState[FirstValueKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets a text for the non-data-bound element.
		/// </summary>
		/// <value>
		/// The non-data-bound element text.
		/// </value>
		/// <remarks>
		/// The <see cref="AppendFirstItem"/> property value must be True for this element to be shown.
		/// </remarks>
		[WebCategory("Data"), Localizable(true), WebDescription("Description_FirstText"), Themeable(false), DefaultValue("")]
		public virtual string FirstText
		{
			get
			{
				return (string)(ViewState[FirstTextKey] ?? string.Empty);
			}

			set
			{
				ViewState[FirstTextKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the empty value is returned instead of a space, when a space is shown in a drop-down list.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if returning the empty value is required; otherwise, <c>false</c>.
		/// </value>
		[DefaultValue(false), WebDescription("Description_IdentifySpaceWithEmpty"), WebCategory("Data"), Themeable(false)]
		public virtual bool IdentifySpaceWithEmpty
		{
			get
			{
				return (bool)(ViewState[IdentifySpaceWithEmptyKey] ?? false);
			}

			set
			{
				ViewState[IdentifySpaceWithEmptyKey] = value;

				// Turning the option on normalises an existing all-space selection right away.
				if (value && !string.IsNullOrEmpty(SelectedValue) && (SelectedValue.Trim().Length == 0))
				{
					SelectedValue = string.Empty;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a space at the beginning or in other positions should be encoded.
		/// </summary>
		/// <value>
		/// <c>true</c> if the space should be encoded; otherwise, <c>false</c>.
		/// </value>
		[DefaultValue(false), WebDescription("Description_KeepSpace"), WebCategory("Appearance"), Themeable(false)]
		public virtual bool KeepSpace
		{
			get
			{
				return (bool)(ViewState[KeepSpaceKey] ?? false);
			}

			set
			{
				ViewState[KeepSpaceKey] = value;
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the rendered text in a drop-down list should be encoded.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the rendered text in a drop-down list should be encoded; otherwise, <c>false</c>.
		/// </value>
		[DefaultValue(true), Themeable(false), WebDescription("Description_HtmlEncode"), WebCategory("Appearance")]
		public virtual bool HtmlEncode
		{
			get
			{
				return (bool)(ViewState[HtmlEncodeKey] ?? true);
			}

			set
			{
				ViewState[HtmlEncodeKey] = value;
			}
		}

		/// <summary>
		/// Gets or sets a client-side function that is called when the <see cref="SelectedIndex"/> changing or postback occurs.
		/// </summary>
		/// <value>A string that is the client-side function that is called when the index selection in a list control changes or postback starts.</value>
		[Themeable(false), WebDescription("Description_OnClientChange"), DefaultValue(""), WebCategory("Behavior")]
		public virtual string OnClientChange
		{
			get
			{
				// Kept in the rendered attributes, not in view state, so it is written as the
				// select's onchange handler.
				return Attributes[OnClientChangeKey] ?? string.Empty;
			}

			set
			{
				Attributes[OnClientChangeKey] = value;
			}
		}

		/// <summary>
		/// Stores the static items and invokes the <see cref="System.Web.UI.Control.OnInit"/> method of the base class.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// Collection items are copied to an array, since the list control may be initalized already before the server binding

			staticItems = new ListItem[Items.Count];

			// Items declared in markup are captured here, before any binding can replace them, so
			// that KeepStaticItems can restore them later.
			Items.CopyTo(staticItems, 0);

			base.OnInit(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.WebControls.ListControl.SelectedIndexChanged"/> event, if selected index has been changed.
		/// </summary>
		protected override void RaisePostDataChangedEvent()
		{
			// The base event is raised directly unless AutoPostBack and CausesValidation are both
			// on and RaiseEventWithIsNotValid is off.
			if (!AutoPostBack || !CausesValidation || RaiseEventWithIsNotValid)
			{
				base.RaisePostDataChangedEvent();

				return;
			}

			// Validates only this control's group and skips the change event when the page is
			// invalid.
			Page.Validate(ValidationGroup);

			if (!Page.IsValid)
			{
				return;
			}

			OnSelectedIndexChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Loads the state on a page by viewing the current control.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			// By this point the posted selection has been applied, so the value is cached now and
			// kept through a later rebind. A list not bound yet has no selection to keep.
			if (selectedValue == null && SelectedItem != null)
			{
				// Postback data are imported only in the "LoadViewState" method, so it is useless to delay this call

				selectedValue = base.SelectedValue;
			}

			base.OnLoad(e);
		}

		/// <summary>
		/// Builds a list of elements from a data source that is queried for values and texts.
		/// </summary>
		/// <param name="data">The source list that is used for building a list of elements.</param>
		protected override void PerformDataBinding(IEnumerable data)
		{
			// If user does not want to delete static elements, they are saved and transferred to the clear list after binding

			bool wasSelected = ((bool?)ViewState[DataBoundModeKey] ?? false) && (Items.Count > 0);

			ListItem[] staticItems = null;

			// With AppendDataBoundItems, or null data, the current items are kept; otherwise only
			// the markup items captured in OnInit are, and only when KeepStaticItems is on.
			if ((Items.Count > 0) && ((data == null) || AppendDataBoundItems))
			{
				staticItems = new ListItem[Items.Count];

				Items.CopyTo(staticItems, 0);
			}
			else
			{
				// The items captured in OnInit never hold the first item, so it must be added again.
				wasSelected = false;

				if (KeepStaticItems)
				{
					staticItems = this.staticItems;
				}
			}

			// The selection is captured before binding clears the items, so it can be restored
			// afterwards.
			if (selectedValue == null)
			{
				ListItem item = SelectedItem;

				if (item != null)
				{
					selectedValue = item.Value;
				}
			}

			BasePerformDataBindingSafe(data);

			if (staticItems != null)
			{
				InsertFirstListItems(staticItems);
			}
			else
			{
				// With no static items, the earlier first item was cleared along with them, so a
				// new one is needed.
				wasSelected = false;
			}

			if (AppendFirstItem && !wasSelected)
			{
				// Inserted at most once: a kept first item makes wasSelected true and prevents a
				// duplicate.
				Items.Insert(0, CreateFirstListItem());

				wasSelected = true;
			}

			if (AppendUnknownValue && (selectedValue != null))
			{
				EnsureValueInItems(selectedValue, wasSelected);
			}

			// Selecting a value that no item holds would fail in the base control, so the unknown
			// value is added above first when enabled.
			base.SelectedValue = selectedValue;

			// Recorded so later SelectedValue sets know whether index 0 holds a first item.
			ViewState[DataBoundModeKey] = wasSelected;
		}

		/// <summary>
		/// Renders the <see cref="T:System.Web.UI.WebControls.DropDownList"/> control to the specified <see cref="T:System.Web.UI.HtmlTextWriter"/> object. For an overview of the tag rendered by this method, see <see cref="T:System.Web.UI.WebControls.ListControl"/>.
		/// </summary>
		/// <param name="writer">An <see cref="T:System.Web.UI.HtmlTextWriter"/> object that represents the output stream to render HTML content on the client.</param>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			bool multi = false;

			bool inOptionGroup = false;

			bool htmlEncode = HtmlEncode;

			bool keepSpace = KeepSpace;

			foreach (ListItem item in Items)
			{
				if (!item.Enabled)
				{
					continue;
				}
				
				// Subclasses mark group items; a group stays open until the next group item or the
				// end of the list.
				bool isOptionGroup = ConfirmOptionGroup(item);
				
				if (isOptionGroup)
				{
					if (inOptionGroup)
					{
						writer.RenderEndTag();
						writer.WriteLine();
					}
					else
					{
						inOptionGroup = true;
					}

					// The third argument makes the writer encode the text as an attribute value.
					writer.AddAttribute("label", item.Text, true);
				}
				else
				{
					writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value, true);
					
					
					if (item.Selected)
					{
						if (multi)
						{
							// A second selected item is reported by the base check, since a
							// single-select list allows only one.
							VerifyMultiSelect();
						}
						
						multi = true;
						writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected", false);
					}
				}
				
				System.Web.UI.AttributeCollection attributes = item.Attributes;
				
				foreach (string key in attributes.Keys)
				{
					writer.AddAttribute(key, attributes[key]);
				}

				if (isOptionGroup)
				{
					writer.RenderBeginTag("optgroup");
					writer.WriteLine();
				}
				else
				{
					writer.RenderBeginTag(HtmlTextWriterTag.Option);

					if (Page != null)
					{
						// Every rendered value is registered, so event validation accepts it when
						// it is posted back.
						Page.ClientScript.RegisterForEventValidation(UniqueID, item.Value);
					}

					// Encoding and space handling follow HtmlEncode and KeepSpace; text is encoded
					// by default, and spaces are kept only with KeepSpace.
					WebUtility.HtmlEncode(item.Text, htmlEncode, keepSpace, false, writer);
					writer.RenderEndTag();
					writer.WriteLine();
				}
			}
			
			// Closes the last open group, since groups are only closed when the next one starts.
			if (inOptionGroup)
			{
				writer.RenderEndTag();
				writer.WriteLine();
			}
		}

		/// <summary>
		/// Confirms that a list entry represents an optional group, but not a regular list item.
		/// </summary>
		/// <param name="listItem">Item to be checked.</param>
		/// <returns>
		/// 	<c>true</c> if the item represents an option group; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool ConfirmOptionGroup(ListItem listItem)
		{
			return false;
		}

		/// <summary>
		/// Converts the value to a string based on the format string supplied.
		/// </summary>
		/// <param name="value">The converted object.</param>
		/// <param name="formatString">The display format for converting an object into a string.</param>
		/// <returns>The string obtained by converting the object.</returns>
		private static string ConvertFromText(object value, string formatString)
		{
			if (value == null)
			{
				return null;
			}

			if (!string.IsNullOrEmpty(formatString))
			{
				return Utility.Format(formatString, value);
			}

			return value.ToString();
		}

		/// <summary>
		/// Creates the list item that must be shown instead of the non-data-bound value.
		/// </summary>
		/// <returns>A list item instead of the non-data-bound value.</returns>
		private ListItem CreateFirstListItem()
		{
			// FirstText is read from view state directly, so a text set to "" is kept as is; only
			// an unset text falls back to FirstValue.
			return new ListItem(ConvertFromText((string)ViewState[FirstTextKey] ?? FirstValue, DataTextFormatString), FirstValue);
		}

		/// <summary>
		/// Inserts default list items at the beginning of a collection.
		/// </summary>
		/// <param name="insertItems">Item collection that needs to be inserted.</param>
		private void InsertFirstListItems(ListItem[] insertItems)
		{
			ListItemCollection items = Items;

			// First copy the collection to the array, since the values inserted at the beginning of the collection are required again after that

			if (items.Count > 0)
			{
				// The bound items are kept aside, so the static items can be put ahead of them
				// while both keep their order.
				ListItem[] targetItems = new ListItem[items.Count];

				items.CopyTo(targetItems, 0);

				items.Clear();

				items.AddRange(insertItems);
				items.AddRange(targetItems);

				return;
			}

			items.AddRange(insertItems);
		}

		/// <summary>
		/// Implements the underlying data binding plus clears an item collection before binding.
		/// </summary>
		/// <param name="data">The list being data-bound to the control.</param>
		private void BasePerformDataBindingSafe(IEnumerable data)
		{
			// You need to save the value selected via the "SelectedValue" set, since the "SelectedIndex" clearing resets the value - clearing may also cause errors if the collection clearer unselects items by value once data are loaded

			string selectedValue = this.selectedValue;

			Items.Clear();

			// Clears the base selection so a stale value cannot fail against the new items.
			base.SelectedValue = null;

			base.PerformDataBinding(data);
			
			this.selectedValue = selectedValue;
		}

		/// <summary>
		/// Adds the current selected value when the data source does not contain this value.
		/// </summary>
		/// <param name="value">The selected value.</param>
		/// <param name="firstItemAdded">Specifies whether the first element is added to a drop-down list after this method completes its execution.</param>
		private void EnsureValueInItems(string value, bool firstItemAdded)
		{
			foreach (ListItem item in Items)
			{
				// An ordinal match is not required here: CompareTo follows the current culture's
				// rules.
				if (value.CompareTo(item.Value) == 0)
				{
					return;
				}
			}

			// Placed after the first item when there is one. Example: a posted "42" not found in
			// the data becomes "42" at index 1, formatted with UnknownTextFormat.
			Items.Insert(firstItemAdded ? 1 : 0, new ListItem(ConvertFromText(value, UnknownTextFormat), value));
		}
	}
}
