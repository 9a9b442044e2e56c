/*
 * Keeps a lock-guarded list of web applications in which each ApplicationId appears at most once,
 * and drops an application when it raises an immediate Stop. The insert, set, remove and clear
 * overrides keep each listed application's Stop event wired to a private StopEventReceiver, whose
 * handler calls Remove by id. Remove and Replace search and change the list under the writer lock.
 * Dispose unhooks the handlers and sets a flag so that later inserts and replacements no longer
 * subscribe.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using EvvaVik.ZalriNia.Framework.Net;
using EvvaVik.ZalriNia.Framework.Collection;
using EvvaVik.ZalriNia.Framework.Web.Properties;

namespace EvvaVik.ZalriNia.Framework.Web.Hosting
{
	[DebuggerDisplay("Count = {list.Count}")]
	public class WebApplicationCollection : ReaderWriterLockCollection<IWebApplication>, IDisposable
	{
		private readonly StopEventReceiver	stopEventReceiver;
		private bool						alreadyDisposed;

		public WebApplicationCollection()
		{
			this.stopEventReceiver = new StopEventReceiver(this);
		}

		/// <summary>
		/// Returns false when no application has this id, and the list is left unchanged.
		/// </summary>
		public bool Remove(string applicationId)
		{
			using (this.ReaderWriterLock.AcquireWriterLock())
			{
				int index = IndexOf(applicationId);

				if (index == -1)
				{
					return false;
				}
				else
				{
					RemoveItem(index);
					return true;
				}
			}
		}

		/// <summary>
		/// A new id is appended at the end and the call returns false. An existing id is
		/// overwritten in place and the call returns true, so an entry at index 2 stays at index 2.
		/// </summary>
		public bool Replace(IWebApplication item)
		{
			using (this.ReaderWriterLock.AcquireWriterLock())
			{
				int index = IndexOf(item.ApplicationId);

				if (index == -1)
				{
					InsertItem(base.Items.Count, item);
					return false;
				}
				else
				{
					SetItem(index, item);
					return true;
				}
			}
		}

		void IDisposable.Dispose()
		{
			Dispose();
		}

		/// <summary>
		/// Repeated calls return at once because of the flag. After the flag is set, the overrides
		/// below stop changing Stop subscriptions.
		/// </summary>
		internal void Dispose()
		{
			using (this.ReaderWriterLock.AcquireWriterLock())
			{
				if (this.alreadyDisposed)
				{
					return;
				}
				this.alreadyDisposed = true;

				foreach (IWebApplication item in this.Items)
				{
					item.Stop -= this.stopEventReceiver.WebApplicationOnStopHandler;
				}

				this.stopEventReceiver.Dispose();
			}
		}

		protected override void InsertItem(int index, IWebApplication item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			// Rejects an application whose id is already listed before anything is added.
			if (IndexOf(item.ApplicationId) != -1)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_WebApplicationCollection_DuplicateApplicationId, item.ApplicationId), "item");
			}

			base.InsertItem(index, item);

			if (!this.alreadyDisposed)
			{
				item.Stop += this.stopEventReceiver.WebApplicationOnStopHandler;
			}

			Logging.Hosting.Debug(5441, Resources.Log_Hosting_WebApplicationCollection_InsertItem,
				item.ApplicationId, index);
		}

		protected override void SetItem(int index, IWebApplication item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			IWebApplication oldItem = base.Items[index];

			// The duplicate check is skipped when the new item keeps the old id, so an application
			// can be swapped for another one with the same id.
			if (oldItem.ApplicationId != item.ApplicationId && IndexOf(item.ApplicationId) != -1)
			{
				throw new ArgumentException(Utility.Format(Resources.Argument_WebApplicationCollection_DuplicateApplicationId, item.ApplicationId), "item");
			}

			base.SetItem(index, item);

			if (!this.alreadyDisposed)
			{
				// Moves the Stop subscription from the outgoing application to the incoming one,
				// so only listed applications can remove themselves.
				oldItem.Stop -= this.stopEventReceiver.WebApplicationOnStopHandler;
				item.Stop += this.stopEventReceiver.WebApplicationOnStopHandler;
			}

			Logging.Hosting.Debug(5442, Resources.Log_Hosting_WebApplicationCollection_SetItem,
				item.ApplicationId, oldItem.ApplicationId, index);
		}

		protected override void RemoveItem(int index)
		{
			IWebApplication item = base.Items[index];

			base.RemoveItem(index);

			if (!this.alreadyDisposed)
			{
				item.Stop -= this.stopEventReceiver.WebApplicationOnStopHandler;
			}

			Logging.Hosting.Debug(5443, Resources.Log_Hosting_WebApplicationCollection_RemoveItem,
				item.ApplicationId, index);
		}

		protected override void ClearItems()
		{
			if (!this.alreadyDisposed)
			{
				foreach (IWebApplication item in this.Items)
				{
					item.Stop -= this.stopEventReceiver.WebApplicationOnStopHandler;
				}
			}

			// The count is taken before clearing so the log reports how many items were removed.
			int count = base.Items.Count;
			base.ClearItems();
			Logging.Hosting.Debug(5444, Resources.Log_Hosting_WebApplicationCollection_ClearItems, count);
		}

		//--------------------------------------------------

		private int IndexOf(string applicationId)
		{
			for (int i = 0; i < this.Items.Count; i++)
			{
				if (this.Items[i].ApplicationId == applicationId)
				{
					return i;
				}
			}
			return -1;
		}

		//--------------------------------------------------

		private sealed class StopEventReceiver : IndefiniteMarshalByRefObject
		{
			private readonly WebApplicationCollection collection;

			internal StopEventReceiver(WebApplicationCollection collection)
			{
				this.collection	= collection;
			}

			/// <summary>
			/// Only an immediate stop removes the application; any other stop notification leaves
			/// it in the list.
			/// </summary>
			public void WebApplicationOnStopHandler(object sender, WebApplicationStopEventArgs e)
			{
				if (e.Immediate)
				{
					collection.Remove(e.ApplicationId);
				}
			}
		}
	}
}
