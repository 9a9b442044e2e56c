namespace EvvaVik.ZalriNia.Framework.Reflection {
	/// <summary>
	/// PublicAndNonPublicThenPublicOnly (alias Instance): the first member of a path at any
	/// access level, the members below it public only.
	/// </summary>
	public enum MemberAccessLevel {
		PublicOnly,
		PublicAndNonPublic,
		PublicAndNonPublicThenPublicOnly,
		/// <summary>
		/// Same as <see cref="PublicAndNonPublicThenPublicOnly"/>.
		/// </summary>
		Instance = PublicAndNonPublicThenPublicOnly
	}
}
