/*
 * Ready is zero, so a zero-initialized field reads Ready.
 */
namespace EvvaVik.ZalriNia.Framework.Threading {
	public enum TimerItemState {
		Ready,
		Fired,
		Canceled
	}
}
