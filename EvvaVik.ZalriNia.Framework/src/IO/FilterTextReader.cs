/*
 * Forwards every read of an abstract text-reader filter to the inner TextReader it wraps, so
 * derived filters only override what they change. The constructor picks once how the end of input
 * is detected, storing a delegate that Peek and the private EndOfStream property consult. After
 * Dispose, or after a disposing call closes the inner reader, the stored reader is null and every
 * read throws ObjectDisposedException. The inner reader is closed on disposal unless leaveOpen was
 * given.
 */
namespace EvvaVik.ZalriNia.Framework.IO
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using EvvaVik.ZalriNia.Framework.Reflection;

    /// <summary>
    /// 文本读取器筛选器基类。
    /// </summary>
    public abstract class FilterTextReader : TextReader
    {
        /// <summary>
        /// 是否在释放时保留文件流。
        /// </summary>
        private readonly bool leaveOpen;

        /// <summary>
        /// 检查是否到文件尾的方法引用。
        /// </summary>
        private readonly PeekCheckDelegate peekCheck = null;

        /// <summary>
        /// 输入文件。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TextReader reader;

        #region protected
        #region 构造器
        /// <summary>
        /// 构造器。
        /// </summary>
        /// <param name="reader">输入的文件对象。</param>
        protected FilterTextReader(TextReader reader)
            : this(reader, false)
        {
        }

        /// <summary>
        /// 构造器。
        /// </summary>
        /// <param name="reader">输入的文件对象。</param>
        /// <param name="leaveOpen">是否在释放时保留文件流。</param>
        protected FilterTextReader(TextReader reader, bool leaveOpen)
        {
            // A null reader is rejected here because every read method dereferences it and treats
            // a null reader as meaning disposed.
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.reader = reader;
            this.leaveOpen = leaveOpen;

            // When the inner reader is another filter, its private EndOfStream is reachable from
            // this class, so stacked filters pass the end check down the chain to the innermost
            // reader's own check.
            var tr = reader as FilterTextReader;
            if (tr != null)
            {
                this.peekCheck = () => !tr.EndOfStream;
                return;
            }

            // A StreamReader exposes EndOfStream directly, so no reflection is needed.
            var sr = reader as StreamReader;
            if (sr != null)
            {
                this.peekCheck = () => !sr.EndOfStream;
                return;
            }

            // The AutoDetectEncodingStreamReader's own EndOfStream property is used as the end
            // check.
            var autoDetectReader = reader as AutoDetectEncodingStreamReader;
            if (autoDetectReader != null)
            {
                this.peekCheck = () => !autoDetectReader.EndOfStream;
                return;
            }

            // For any other reader type, a public instance property named EndOfStream is sought by
            // reflection.
            Type readerType = reader.GetType();
            try
            {
                // The lookup matches the name ignoring case and requires a bool result with no
                // index parameters; if more than one property matches, AmbiguousMatchException is
                // thrown and swallowed below, leaving the default check.
                PropertyInfo property = readerType.GetProperty("EndOfStream", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, typeof(bool), new Type[0], null);
                if (property != null)
                {
                    var accessor = MemberValueAccessor.GetInstance(property);

                    // The accessor result is negated because peekCheck answers "data remains", the
                    // opposite of EndOfStream.
                    this.peekCheck = () => !(bool)accessor.GetValue(reader);
                    return;
                }
            }
            catch (AmbiguousMatchException)
            {
            }

            // With no end property available, the check always reports that data remains, so Peek
            // falls back entirely on the inner reader's Peek, which returns -1 itself at end.
            this.peekCheck = () => true;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 获取内部使用的输入文件流对象。
        /// </summary>
        protected TextReader BaseReader
        {
            get
            {
                return this.reader;
            }
        }

        /// <summary>
        /// 获取是否在释放时保留文件流。
        /// </summary>
        protected bool LeaveOpen
        {
            get
            {
                return this.leaveOpen;
            }
        }
        #endregion
        #endregion

        #region private
        #region 委托/事件类型

        /// <summary>
        /// 进行数据头尾检查的方法代表。
        /// </summary>
        /// <returns>如果在不是数据尾时返回值为真。</returns>
        private delegate bool PeekCheckDelegate();
        #endregion

        #region 属性
        /// <summary>
        /// 获取是否到了文件尾。
        /// </summary>
        private bool EndOfStream
        {
            get
            {
                // EndOfStream is the inverse of the stored check; an enclosing filter reads it
                // through the lambda set at the first branch of its constructor.
                return !this.peekCheck();
            }
        }
        #endregion
        #endregion

        #region public
        #region 方法
        /// <summary>
        /// 从输入流中取得一个字符。
        /// </summary>
        /// <returns>如果当前文件到达文件尾则返回 -1，否则返回输入流的下一个字符。</returns>
        public override int Peek()
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            // When the stored check reports end, -1 is returned without calling the inner Peek at
            // all.
            if (!this.peekCheck())
            {
                return -1;
            }

            return this.reader.Peek();
        }

        /// <summary>
        /// 从输入流中取得一个字符，并提升流的位置。
        /// </summary>
        /// <returns>从输入流中读取的下一个字符，或为该流表示的文本的结尾之前读取的字符 -1。  </returns>
        public override int Read()
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            // Read and the other read methods forward directly and do not consult the stored end
            // check; only Peek does.
            return this.reader.Read();
        }

        /// <summary>
        /// 从输入流中读取一个字符块，并推进流的位置。
        /// </summary>
        /// <param name="buffer">该方法返回时包括指定字符数组（该数组的值已由 index 和 （index + count -1） 之间的字符替换）。  </param>
        /// <param name="index"><paramref name="buffer"/>中开始写入的索引。</param>
        /// <param name="count">要读取的最大字符数。 如果已到达读取器的末尾，则返回较少的值。  </param>
        /// <returns>写入到缓冲区的字符数。 如果数据当前不可用，则此数字可能小于请求的字符数，即使未到达流的末尾也行，否则为 0 （零）。 </returns>
        public override int Read([In, Out] char[] buffer, int index, int count)
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            return this.reader.Read(buffer, index, count);
        }

        /// <summary>
        /// 从当前流中读取最大的字符count，从index开始，并向前推进为阅读而选择的字符。
        /// </summary>
        /// <param name="buffer">该方法返回时，包含指定字符数组，该数组的值已被<paramref name="index"/> 和 （<paramref name="index"/>+<paramref name="count"/>-1） 之间的字符替换。  </param>
        /// <param name="index">该方法在开始从当前流中读取的缓冲区<paramref name="buffer"/>中的位置。</param>
        /// <param name="count">要读取的最大字符数。</param>
        /// <returns>读入<paramref name="buffer"/>中用于读取的字节数。 如果读取了<paramref name="count"/>字节，返回值为<paramref name="count"/>。</returns>
        public override int ReadBlock(char[] buffer, int index, int count)
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            return this.reader.ReadBlock(buffer, index, count);
        }

        /// <summary>
        /// 从当前字符流中读取一行字符并将数据作为字符串返回。
        /// </summary>
        /// <returns>输入流中的下一行，若为<see langword="null"/>则表示到达了输入流的末尾。</returns>
        public override string ReadLine()
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            return this.reader.ReadLine();
        }

        /// <summary>
        /// 将文本读取器的所有剩余字符作为一个文本块返回。。  
        /// </summary>
        /// <returns>返回值也可以是从当前文件位置到文件末尾包含的文本，如果读取器已经位于文本末尾，则返回值为 null。  </returns>
        public override string ReadToEnd()
        {
            if (this.reader == null)
            {
                throw new ObjectDisposedException(null);
            }

            return this.reader.ReadToEnd();
        }
        #endregion

        #region 受保护方法
        /// <summary>
        /// 释放文本读取器。
        /// </summary>
        /// <param name="disposing">是否通过读写器的Dispose方法调用此方法。</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs first, inside try, so the finally block still releases the
                // inner reader if it throws.
                base.Dispose(disposing);
            }
            finally
            {
                // Nothing is done with the inner reader when called from a finalizer (disposing
                // false) or when it has already been released.
                if (disposing && this.reader != null)
                {
                    try
                    {
                        // With leaveOpen true the caller keeps ownership of the inner reader, so
                        // it is only detached, not closed.
                        if (!this.leaveOpen)
                        {
                            this.reader.Close();
                        }
                    }
                    finally
                    {
                        // Clearing the reference in finally, even if Close throws, makes later
                        // reads throw ObjectDisposedException and makes a second Dispose skip this
                        // block.
                        this.reader = null;
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
