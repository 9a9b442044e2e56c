/*
 * Named, typed accessor that gets or sets one value on a bean, with read and write flags.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data {
	public interface IDbFieldBinder {
		string Name {
			get;
		}

		Type Type {
			get;
		}

		bool CanRead {
			get;
		}

		bool CanWrite {
			get;
		}

		object GetValue(object bean);
		void SetValue(object bean, object value);
	}
}
