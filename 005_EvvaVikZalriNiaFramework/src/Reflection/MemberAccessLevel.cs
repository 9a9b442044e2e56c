namespace EvvaVik.ZalriNia.Framework.Reflection {
	/// <summary>
	/// Last value: try non-public members first, then public only.
	/// </summary>
	public enum MemberAccessLevel {
		PublicOnly,
		PublicAndNonPublic,
		PublicAndNonPublicThenPublicOnly
	}
}
