/*
 * Description attribute whose constructor argument is a resource key. The first read of
 * Description replaces the stored text with the resource string, and an empty string when the key
 * is missing. Later reads return the stored text.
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
    internal sealed class WebDescriptionAttribute : DescriptionAttribute
    {
        private bool localized;

        internal WebDescriptionAttribute([Localizable(false)] string description)  : base(description)
        {
        }

        /// <summary>
        /// Uses DescriptionAttribute as its identity, so it takes the place of a plain description
        /// instead of being added next to it.
        /// </summary>
        public override object TypeId
        {
            get
            {
                return typeof(DescriptionAttribute);
            }
        }

        public override string Description
        {
            get
            {
                if (!localized)
                {
                    localized = true;
                    DescriptionValue = Resources.ResourceManager.GetString(base.Description, Resources.Culture) ?? string.Empty;
                }

                return base.Description;
            }
        }
    }
}
