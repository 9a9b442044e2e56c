/*
 * Represents a message identified by a sequence number that can be chained to a following message
 * through Join and Next, and claimed once through MarkUsed. Claiming is lock-free: markedTick
 * stays 0 until the first successful MarkUsed stores the tick count there.
 */
namespace EvvaVik.ZalriNia.Framework.Threading
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// 提供賦予說明訊息所使用的類別，用於避免記錄相同訊息。
    /// </summary>
    /// <remarks>
    /// <para>即使已經過定期移除，訊息還會保留一段時間。（快取）</para></remarks>
    [DebuggerDisplay(@"\{No = {sequenceNo}\}")]
    public class Message
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly long sequenceNo;

        /// <summary>
        /// Volatile, so a link set by Join on one thread is visible to threads reading Next.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private volatile Message next;

        /// <summary>
        /// Zero means unmarked. Any other value is the tick count recorded when MarkUsed succeeded.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int markedTick;

        /// <summary>
        /// 初始化 <see cref="Message"/> 類別的新執行個體。
        /// </summary>
        /// <param name="sequenceNo">所建立的訊息所屬的序號。</param>
        public Message(long sequenceNo)
        {
            this.sequenceNo = sequenceNo;
        }

        /// <summary>
        /// 取得序號。
        /// </summary>
        /// <value>序號。</value>
        public long SequenceNo
        {
            get { return this.sequenceNo; }
        }

        /// <summary>
        /// 取得連結下一個訊息。
        /// </summary>
        /// <value>紀錄訊息。</value>
        internal Message Next
        {
            get { return this.next; }
        }

        /// <summary>
        /// 取得最後利用的顯示值。
        /// </summary>
        /// <value>顯示值。</value>
        internal int MarkedTick
        {
            get { return this.markedTick; }
        }

        /// <summary>
        /// 標記此訊息為使用中。
        /// </summary>
        /// <returns>如果傳回 True，則代表此訊息成功標記為使用中。如果由另一執行緒處理，則傳回 False。</returns>
        /// <remarks>此方法為非封鎖和非鎖定。
        /// <para>使用中的訊息將防止標記為已刪除。</para></remarks>
        internal bool MarkUsed()
        {
            int tickCount = Environment.TickCount;
            // Zero is reserved as the unmarked value, so a tick count of 0 is stored as -1.
            // Otherwise the message would still look unmarked and a later call would also succeed.
            if (tickCount == 0)
            {
                tickCount = -1;
            }

            // The swap happens only while the field is still 0, so among racing callers exactly
            // one gets true. Every later call returns false and leaves the first tick in place.
            return Interlocked.CompareExchange(ref this.markedTick, tickCount, 0) == 0;
        }

        /// <summary>
        /// 加入新的訊息。
        /// </summary>
        /// <param name="message">新的訊息。</param>
        internal void Join(Message message)
        {
            // 加入訊息
            this.next = message;
        }
    }
}
