/*
 * Category attribute whose display text is taken from this assembly's resources under "Category_"
 * plus the category name when the base lookup returns null.
 */
using System.ComponentModel;

using EvvaVik.ZalriNia.Framework;
using EvvaVik.ZalriNia.Framework.Web.Properties;
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Data;
using System.Runtime.CompilerServices;

namespace EvvaVik.ZalriNia.Framework.Web
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class WebCategoryAttribute : CategoryAttribute
    {
        internal WebCategoryAttribute([Localizable(false)] string category) : base(category)
        {
        }

        /// <summary>
        /// Reports CategoryAttribute as its identity, so it takes the same slot as a plain
        /// CategoryAttribute in attribute collections instead of sitting beside one.
        /// </summary>
        public override object TypeId
        {
            get
            {
                return typeof(CategoryAttribute);
            }
        }

        protected override string GetLocalizedString(string value)
        {
            string localizedString = base.GetLocalizedString(value);
            return localizedString == null ? Resources.ResourceManager.GetString("Category_" + value, Resources.Culture) : localizedString;
        }
    }
}
