/*
 * Supplies a description whose constructor text is a resource key: the first read of Description
 * swaps it for the localized resource string, and every later read returns that stored value.
 */
using System.ComponentModel;
using EvvaVik.ZalriNia.Framework.ServiceProcess.Properties;

namespace EvvaVik.ZalriNia.Framework.ServiceProcess
{
	internal sealed class ServiceDescriptionAttribute : DescriptionAttribute
	{
		private bool localized;

		internal ServiceDescriptionAttribute(string description)
			: base(description) {
		}

		public override object TypeId {
			get { return typeof(ServiceDescriptionAttribute); }
		}

		public override string Description {
			get {
				if (!localized) {
					localized = true;
					DescriptionValue = Resources.ResourceManager.GetString(base.Description, Resources.Culture);
				}
				return base.Description;
			}
		}
	}
}
