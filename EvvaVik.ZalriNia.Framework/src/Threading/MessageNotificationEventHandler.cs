/*
 * Generic handler whose payload type is Message or a subclass.
 */
namespace EvvaVik.ZalriNia.Framework.Threading {
	public delegate void MessageNotificationEventHandler<T>(object sender, MessageNotificationEventArgs<T> e) where T : Message;
}
