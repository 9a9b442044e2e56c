/*
 * A GridView column that shows a data field as text and adds two flags, KeepSpace and KeepBreak,
 * both stored in view state and defaulting to false. At format time, if the column supports HTML
 * encoding and either flag is on, the base-formatted text is passed through WebUtility.HtmlEncode
 * along with both flag values. CreateField and CopyProperties let the base class clone the column
 * as this type with both flags carried over.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvvaVik.ZalriNia.Framework.Web.UI.WebControls
{
    /// <summary>
    /// Represents a column in <see cref="T:System.Web.UI.WebControls.GridView" />
    ///         control that displays the data field value of the bound field as text.
    ///         </summary>
    [ControlInitializerTarget]
    [WebDescription("Description_BoundField")]
    public class BoundField : global::System.Web.UI.WebControls.BoundField
    {
        #region Constants (2)

        private const string KeepSpaceKey = "KeepSpace";
        private const string KeepBreakKey = "KeepBreak";

        #endregion Constants

        #region Constructors (1)

        /// <exclude/>
        public BoundField()
            : base()
        {
            // Runs after the base constructor, so the values ControlInitializer applies override
            // the base defaults.
            ControlInitializer.ApplyProperties(this);
        }

        #endregion Constructors

        #region Properties (2)

        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_KeepSpace")]
        [DefaultValue(false)]
        public virtual bool KeepSpace
        {
            get
            {
                // If nothing has been stored yet, the getter returns false, which matches
                // DefaultValue.
                return (bool)(ViewState[KeepSpaceKey] ?? false);
            }
            set
            {
                object objectKeepSpace = ViewState[KeepSpaceKey];
                // An assignment that equals the stored value returns early, so OnFieldChanged is
                // not raised. If nothing is stored yet, even assigning false is stored and raises
                // the change.
                if (objectKeepSpace != null && (bool)objectKeepSpace == value)
                {
                    return;
                }
                ViewState[KeepSpaceKey] = value;
                OnFieldChanged();
            }
        }

        [Themeable(false)]
        [WebCategory("Appearance")]
        [WebDescription("Description_KeepBreak")]
        [DefaultValue(false)]
        public virtual bool KeepBreak
        {
            get
            {
                return (bool)(ViewState[KeepBreakKey] ?? false);
            }
            set
            {
                // Unlike KeepSpace, this setter always stores the value and raises OnFieldChanged,
                // even when the value is unchanged.
                ViewState[KeepBreakKey] = value;
                OnFieldChanged();
            }
        }

        #endregion Properties

        #region Overrides (3)

        protected override System.Web.UI.WebControls.DataControlField CreateField()
        {
            // Returning this derived type means the new field that CopyProperties receives is a
            // BoundField of this class.
            return new BoundField();
        }

        protected override void CopyProperties(System.Web.UI.WebControls.DataControlField newField)
        {
            // The cast depends on CreateField above having produced the instance. It would throw
            // InvalidCastException for any other field type.
            var boundField = (BoundField)newField;
            boundField.KeepSpace = KeepSpace;
            boundField.KeepBreak = KeepBreak;
            base.CopyProperties(newField);
        }

        protected override string FormatDataValue(object dataValue, bool encode)
        {
            var result = base.FormatDataValue(dataValue, encode);
            // The encode argument is not part of this test. With both flags off, or with
            // SupportsHtmlEncode false, the base text is returned unchanged.
            if (!SupportsHtmlEncode ||
                (!KeepSpace && !KeepBreak))
            {
                return result;
            }

            return WebUtility.HtmlEncode(result, false, KeepSpace, KeepBreak);
        }

        #endregion Overrides
    }
}
