/*
 * Pairs a character offset with a line/column position and gives the pair value semantics:
 * equality, hashing and text output all combine both fields, which are fixed at construction.
 */
using System;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.IO
{
    /// <summary>
    /// 字符串的文件中位置
    /// </summary>
    [Serializable]
    internal class TextFileStringPosition
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int offset;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TextFilePosition position;
        internal TextFileStringPosition(int offset, TextFilePosition position)
        {
            this.offset = offset;
            this.position = position;
        }

        /// <summary>
        /// 偏移量
        /// </summary>
        public int Offset { get { return offset; } }

        /// <summary>
        /// 行列位置
        /// </summary>
        public TextFilePosition Position { get { return position; } }

        /// <summary>
        /// 判断是否相等
        /// </summary>
        public static bool operator ==(TextFileStringPosition o1, TextFileStringPosition o2)
        {
            // Two null references count as equal, while a null and a non-null compare unequal
            // without calling Equals on null.
            return (object.ReferenceEquals(o1, null) ? object.ReferenceEquals(o2, null) : o1.Equals(o2));
        }

        /// <summary>
        /// 判断是否不相等
        /// </summary>
        public static bool operator !=(TextFileStringPosition o1, TextFileStringPosition o2)
        {
            return !(o1 == o2);
        }

        /// <summary>
        /// 哈希值
        /// </summary>
        public override int GetHashCode()
        {
            // XOR merges both fields into one hash value.
            return offset ^ position.GetHashCode();
        }

        /// <summary>
        /// 判断是否相等
        /// </summary>
        public override bool Equals(object obj)
        {
            TextFileStringPosition o = obj as TextFileStringPosition;
            // Null or an instance of another type is unequal, and the positions are compared with
            // the == operator as defined for TextFilePosition.
            return (o != null && (offset == o.offset) && (position == o.position));
        }

        /// <summary>
        /// 格式化输出
        /// </summary>
        public override string ToString()
        {
            // Offset 12 gives "12," followed by the position's own text.
            return offset + "," + position;
        }
    }
}
