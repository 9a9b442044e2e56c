/*
 * Collects characters in one StringBuilder and treats the part added since the last MarkBlock as
 * the current block. Length, the indexer and GetLastBlock are all offset by lastBlockIndex, while
 * ToString returns the whole text.
 */
using System.Text;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Json
{
    [DebuggerDisplay("\\{{ToString(),nq}\\}")]
    internal class JsonReadBuffer : IJsonReadBuffer
    {
        private readonly StringBuilder builder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int lastBlockIndex;

        internal JsonReadBuffer(string block)
        {
            builder = new StringBuilder(block);
        }

        public int Length
        {
            get
            {
                return builder.Length - lastBlockIndex;
            }
        }

        public char this[int index]
        {
            get
            {
                return builder[index + lastBlockIndex];
            }
        }

        public void AppendSpace(int value)
        {
            builder.Append((char)value);
        }

        public void Append(int value)
        {
            builder.Append((char)value);
        }

        public string GetLastBlock()
        {
            return builder.ToString(lastBlockIndex, Length);
        }

        public void MarkBlock()
        {
            // Starts a new, empty block at the current end. Example: after "ab", MarkBlock then
            // Append('c') gives Length 1, this[0] 'c' and GetLastBlock "c".
            lastBlockIndex = this.builder.Length;
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
