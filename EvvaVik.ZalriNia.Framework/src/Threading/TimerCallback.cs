/*
 * Shares its name with System.Threading.TimerCallback; files importing both must qualify it.
 */
namespace EvvaVik.ZalriNia.Framework.Threading {
	public delegate void TimerCallback(TimerItem timerItem, object context);
}
