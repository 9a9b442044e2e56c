/*
 * Handler signature for events carrying TimerErrorEventArgs, with a sender.
 */
namespace EvvaVik.ZalriNia.Framework.Threading {
	public delegate void TimerErrorEventHandler(object sender, TimerErrorEventArgs e);
}
