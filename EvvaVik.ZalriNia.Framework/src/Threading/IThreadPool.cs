/*
 * Same signature as System.Threading.ThreadPool.QueueUserWorkItem(WaitCallback, object), returning
 * bool.
 */
using System.Threading;

namespace EvvaVik.ZalriNia.Framework.Threading {
	public interface IThreadPool {
		bool QueueUserWorkItem(WaitCallback callBack, object state);
	}
}
