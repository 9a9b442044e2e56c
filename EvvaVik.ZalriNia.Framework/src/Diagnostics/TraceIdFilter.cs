/*
 * Parses a comma-separated filter string into include and exclude spans of trace event ids, then
 * lets an event through only when its id passes both. Each entry becomes a Range. A leading '!'
 * sends the entry to the exclude list instead of the include list. ShouldTrace treats a missing
 * include list as "every id", and exclusion wins over inclusion in both branches. A null or empty
 * filter therefore passes every event. Both lists are filled only by the constructor and are only
 * read afterwards.
 */
#region Using Directive

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Security.Permissions;

#endregion

namespace EvvaVik.ZalriNia.Framework.Diagnostics
{
    /// <summary>
    /// 表示根据识别符对跟踪信息进行筛选的跟踪过滤器。
    /// </summary>
    /// <remarks>
    /// <para>筛选器字符串的格式为：</para>
    /// <para><c>filter[, ..., filter]</c></para>
    /// <para>其中，每个 <c>filter</c> 代表一个要包括或排除的识别符跨度，用于
    /// 判断跟踪消息是否将被处理。下面是一个示例：</para>
    /// <para><c>!-99999:-57341, -57333, -57329:-57281, -5000:4999, 10000:, :-1, 2</c></para>
    /// <para>下面根据以上示例描述如何设置要包括或排除的识别符跨度：</para>
    /// <list type="number">
    ///     <item><c>!-99999:-57341</c> 排除由数字 <c>-99999</c> 到 <c>-57341</c> 构成的跨度；</item>
    ///     <item><c>-57333</c> 包括数字 <c>-57333</c>；</item>
    ///     <item><c>-57329:-57281</c> 包括由数字 <c>-57329</c> 到 <c>-57281</c> 构成的跨度；</item>
    ///     <item><c>-5000:4999</c> 包括由数字 <c>-5000</c> 到 <c>4999</c> 构成的跨度；</item>
    ///     <item><c>10000:</c> 包括大于等于 <c>10000</c> 的所有数；</item>
    ///     <item><c>:-1</c> 包括小于等于 <c>-1</c> 的所有数；</item>
    ///     <item><c>2</c> 包括数字 <c>2</c>。</item>
    /// </list>
    /// </remarks>
    public class TraceIdFilter : TraceFilter
    {
        /// <summary>
        /// Spans an id must fall in. This stays null when the filter has no plain entries, and
        /// ShouldTrace reads null as no include restriction.
        /// </summary>
        private readonly IList<Range> includeList;
        /// <summary>
        /// Spans that reject an id even when it is included. This is null when no '!' entry was
        /// given.
        /// </summary>
        private readonly IList<Range> excludeList;

        /// <summary>
        /// 初始化 <see cref="TraceIdFilter"/> 类的新实例。
        /// </summary>
        /// <param name="filter">一个字符串，该字符串指定要包括或排除的识别符跨度。</param>
        /// <exception cref="ArgumentException"><c>filter</c> 的格式无效。</exception>
        public TraceIdFilter(string filter)
        {
            // A null or empty filter leaves both lists null, so ShouldTrace passes every id.
            if (string.IsNullOrEmpty(filter))
                return;

            try
            {
                foreach (string item in filter.Split(','))
                {
                    string item2 = item.Trim();
                    // Blank pieces, such as the gap in "1,,2" or after a trailing comma, are
                    // skipped once trimmed.
                    if (item2.Length == 0)
                        continue;

                    IList<Range> list;
                    {
                        if (item2[0] == '!')
                        {
                            // Whitespace after the '!' is dropped, so "! 5" excludes 5, while a
                            // bare "!" adds nothing.
                            item2 = item2.Substring(1).TrimStart();
                            if (item2.Length == 0)
                                continue;

                            // Each list is created only on first use, so an unused list stays
                            // null.
                            list = excludeList ?? (excludeList = new List<Range>());
                        }
                        else
                        {
                            list = includeList ?? (includeList = new List<Range>());
                        }
                    }
                    // Parse failures inside Range surface as FormatException and are caught below.
                    list.Add(new Range(item2));
                }
            }
            catch (FormatException exception)
            {
                // One bad entry rejects the whole filter, and the FormatException becomes the
                // inner exception.
                throw new ArgumentException(Utility.Format(
                    Properties.Resources.Argument_TraceIdFilter_InvalidFilter,
                    filter), "filter", exception);
            }
        }

        /// <summary>
        /// 判断跟踪器是否应处理事件。
        /// </summary>
        /// <param name="cache">此 <see cref="TraceListener"/> 的 <see cref="TraceEventCache"/>，它包含跟踪的当前进程 ID、线程 ID 和堆栈信息。</param>
        /// <param name="source">引发跟踪事件的source。</param>
        /// <param name="eventType">跟踪事件的类型。</param>
        /// <param name="id">跟踪事件标识符。</param>
        /// <param name="formatOrMessage">格式或消息。</param>
        /// <param name="args">用于格式化消息的框，如果没有，则为 <c>null</c>。</param>
        /// <param name="data1">跟踪数据。</param>
        /// <param name="data">多条跟踪数据。</param>
        /// <returns>如果跟踪器应处理事件，则为 <c>true</c>；否则为 <c>false</c>。</returns>
        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // Without include spans every id counts as included, so only the exclude check can
            // reject it.
            if (includeList == null)
            {
                if (excludeList != null)
                {
                    foreach (Range excludeRange in excludeList)
                    {
                        if (excludeRange.Contains(id))
                            return false;
                    }
                }

                return true;
            }

            // The first include span that holds the id decides, and the id is then rejected only
            // if some exclude span also holds it. For "1:10, !5", id 5 is included by 1..10 and
            // then excluded, giving false, while id 6 gives true.
            foreach (Range includeRange in includeList)
            {
                if (includeRange.Contains(id))
                {
                    if (excludeList != null)
                    {
                        foreach (Range excludeRange in excludeList)
                        {
                            if (excludeRange.Contains(id))
                                return false;
                        }
                    }

                    return true;
                }
            }

            // An include list exists but no span holds the id, for example id 20 under "1:10".
            return false;
        }

        /// <summary>
        /// Closed interval of ids built from one filter entry.
        /// </summary>
        [DebuggerDisplay(@"\{{from} - {to}\}")]
        private sealed class Range
        {
            private readonly int from;
            private readonly int to;

            internal Range(string value)
            {
                // With no colon the entry is a single id. Otherwise the text before the first
                // colon is the lower bound and the rest is the upper bound.
                int splitterIndex = value.IndexOf(':');
                if (splitterIndex == -1)
                {
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign, so "
                    // -57333 " parses, while other text throws FormatException.
                    int id = int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);

                    this.from = id;
                    this.to = id;
                    return;
                }

                string fromString = value.Substring(0, splitterIndex);
                string toString = value.Substring(splitterIndex + 1);

                // An empty side means unbounded. "10000:" becomes 10000..int.MaxValue, ":-1"
                // becomes int.MinValue..-1, and ":" alone covers every id.
                this.from = fromString.Length > 0
                    ? int.Parse(fromString, NumberStyles.Integer, CultureInfo.InvariantCulture)
                    : int.MinValue;
                this.to = toString.Length > 0
                    ? int.Parse(toString, NumberStyles.Integer, CultureInfo.InvariantCulture)
                    : int.MaxValue;

                // Reversed bounds are swapped, so "9:3" covers 3..9 rather than nothing.
                if (this.from > this.to)
                {
                    int tempId = this.to;

                    this.to = this.from;
                    this.from = tempId;
                }
            }

            internal bool Contains(int id)
            {
                // Both ends are inclusive, so "-5000:4999" contains -5000 and 4999.
                return this.from <= id && id <= this.to;
            }
        }
    }
}
