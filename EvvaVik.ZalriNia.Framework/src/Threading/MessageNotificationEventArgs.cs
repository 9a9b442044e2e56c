namespace EvvaVik.ZalriNia.Framework.Threading
{
	using System;

	/// <summary>
	/// Carries the message that a notification is about.
	/// </summary>
	/// <typeparam name="T">The type of the message.</typeparam>
	public class MessageNotificationEventArgs<T> : EventArgs where T : Message
	{
		private readonly T message;

		/// <summary>
		/// Initializes a new instance of the <see cref="MessageNotificationEventArgs{T}"/> class.
		/// </summary>
		/// <param name="message">
		/// The message.
		/// </param>
		public MessageNotificationEventArgs(T message)
		{
			this.message = message;
		}

		/// <summary>
		/// Gets the message.
		/// </summary>
		public T Message
		{
			get
			{
				return this.message;
			}
		}
	}
}
