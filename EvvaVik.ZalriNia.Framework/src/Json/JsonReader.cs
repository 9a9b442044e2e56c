/*
 * Splits JSON text into syntax blocks. Each ReadNext skips whitespace, clears the buffer, then
 * reads one block. A block is a single structural character, a quoted string including its quotes
 * and escapes, or any other run of characters up to the next structural character or whitespace.
 * The buffer holds only the latest block, which ReadSyntaxBlock, GetLastSyntaxBlock and
 * GetSpecialCharacter read back. The internal constructor lets a second reader share the same
 * underlying reader and settings while using a different buffer.
 */
using System.Diagnostics;
using System.IO;
using EvvaVik.ZalriNia.Framework.IO;

namespace EvvaVik.ZalriNia.Framework.Json {
    public class JsonReader : FilterTextReader {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly JsonReaderSettings settings;

        private readonly IJsonReadBuffer buffer;

        public JsonReader(TextReader reader)
            : this(reader, null) {}
        public JsonReader(TextReader reader, JsonReaderSettings settings)
            : this(reader, settings, false) {}
        public JsonReader(TextReader reader, bool leaveOpen)
            : this(reader, null, leaveOpen) {}
        public JsonReader(TextReader reader, JsonReaderSettings settings, bool leaveOpen)
            : base(reader, leaveOpen) {
            this.settings = settings ?? new JsonReaderSettings();
            this.buffer = new SyntaxBlockBuffer();
        }
        /// <summary>
        /// Takes the other reader's base reader and settings, so both readers consume the same
        /// character stream.
        /// </summary>
        internal JsonReader(JsonReader reader, IJsonReadBuffer buffer, bool leaveOpen)
            : base(reader.BaseReader, leaveOpen) {
            this.buffer = buffer;
            this.settings = reader.settings;
        }

        public JsonReaderSettings Settings {
            get { return settings; }
        }

        /// <summary>
        /// Returns null at end of input, and otherwise the text of the block just read. For input
        /// {"a":1} with leading spaces, successive calls give {, "a", :, 1 and }.
        /// </summary>
        public string ReadSyntaxBlock() {
            if (!ReadNext()) return null;
            return buffer.GetLastBlock();
        }

        internal static bool IsSpecialCharacter(int value) {
            switch (value) {
            case '[':
            case ']':
            case '{':
            case '}':
            case ',':
            case ':':
                return true;
            }
            return false;
        }
        internal bool ReadNext() {
            if (!SkipSpace()) return false;
            int ch = Peek();
            if (ch == -1) return false;
            if (IsSpecialCharacter(ch)) {
                Read();
                this.buffer.Append(ch);
                return true;
            }
            if (ch == '"')
                ReadStringLiteralBlock();
            else
                ReadOtherLiteralBlock();
            return true;
        }

        internal string GetLastSyntaxBlock() {
            return this.buffer.GetLastBlock();
        }
        /// <summary>
        /// Returns the character only when the last block is exactly one structural character, and
        /// -1 otherwise. A quoted "," has length 3 and so yields -1.
        /// </summary>
        internal int GetSpecialCharacter() {
            if (this.buffer.Length != 1) return -1;
            var ch = buffer[0];
            if (!IsSpecialCharacter(ch)) return -1;
            return ch;
        }
        internal JsonReadBuffer CreateNewBuffer() {
            return new JsonReadBuffer(this.buffer.GetLastBlock());
        }

        private static bool IsWhiteSpace(int value) {
            switch (value) {
            case '\t':
            case '\n':
            case '\r':
            case ' ':
                return true;
            }
            return false;
        }
        private void ReadStringLiteralBlock() {
            this.buffer.Append(this.Read()); // '"' 
            while (true) {
                int ch = Read();
                // An unterminated string at end of input ends the block with what was read so far,
                // without a closing quote.
                if (ch == -1) return;
                this.buffer.Append(ch);
                if (ch == '"') return;
                // A backslash copies the next character unchecked, so an escaped quote does not
                // end the literal.
                if (ch == '\\') {
                    ch = Read();
                    if (ch == -1) return;
                    this.buffer.Append(ch);
                }
            }
        }
        private void ReadOtherLiteralBlock() {
            this.buffer.Append(this.Read()); // any character in a JSON's literal
            while (true) {
                var ch = this.Peek();
                if (ch == -1) return;
                // Peek is used instead of Read so that the terminating character stays in the
                // stream for the next ReadNext. For example, the input true, yields the block true
                // and leaves the comma.
                if (IsSpecialCharacter(ch) || IsWhiteSpace(ch)) return;
                this.Read();
                this.buffer.Append(ch);
            }
        }
        private bool SkipSpace() {
            int ch;
            try {
                while (true) {
                    ch = this.Peek();
                    if (ch == -1) return false;
                    if (!IsWhiteSpace(ch)) return true;
                    Read();
                    this.buffer.AppendSpace(ch);
                }
            } finally {
                this.buffer.MarkBlock();
            }
        }

        [DebuggerDisplay(@"\{{builder.ToString(),nq}\}")]
        private sealed class SyntaxBlockBuffer : IJsonReadBuffer {
            private readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();

            internal SyntaxBlockBuffer() {}

            public int Length {
                get { return this.builder.Length; }
            }
            public char this[int index] {
                get { return this.builder[index]; }
            }

            /// <summary>
            /// Whitespace is dropped here, so a block never includes the spaces that SkipSpace
            /// consumed before it.
            /// </summary>
            public void AppendSpace(int value) {}
            public void Append(int value) {
                this.builder.Append((char) value);
            }
            /// <summary>
            /// SkipSpace calls this before each block is read, discarding the previous block.
            /// </summary>
            public void MarkBlock() {
                this.builder.Length = 0;
            }
            public string GetLastBlock() {
                return this.builder.ToString();
            }
        }
    }
}
