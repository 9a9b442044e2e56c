/*
 * Same member names and order as System.Threading.LockRecursionPolicy.
 */
namespace EvvaVik.ZalriNia.Framework.Threading {
	public enum SupportedRecursion {
		NoRecursion,
		SupportsRecursion
	}
}
