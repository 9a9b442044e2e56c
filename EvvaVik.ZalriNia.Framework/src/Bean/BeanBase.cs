namespace EvvaVik.ZalriNia.Framework.Bean {
	using System;

	/// <summary>
	/// Abstract form of Bean class.
	/// </summary>
	[Serializable]
	public abstract class BeanBase : ICloneable {
		#region Constructor

		/// <summary>
		/// Initializes an instance of the now class.
		/// </summary>
		protected BeanBase() {
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A copy of this object.</returns>
		public virtual object Clone() {
			// This is a shallow copy, so reference-typed fields stay shared with the original.
			// Derived types holding mutable references must override this if the copies should be
			// independent.
			return MemberwiseClone();
		}

		#endregion
	}
}
