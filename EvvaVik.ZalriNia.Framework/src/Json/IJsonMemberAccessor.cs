/*
 * Named member setter taking a culture, on top of array and object creation.
 */
using System.Globalization;

namespace EvvaVik.ZalriNia.Framework.Json {
	public interface IJsonMemberAccessor : IJsonStructureCreator {
		string Name {
			get;
		}

		bool IsRawValue {
			get;
		}

		void SetValue(object bean, object value, CultureInfo culture);
	}
}
