#pragma warning disable 1591
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using EvvaVik.ZalriNia.Framework.IO;
using Resources = EvvaVik.ZalriNia.Framework.Properties.Resources;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// SQLテンプレートリーダ。<br />
    /// スレッドセーフ実装
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Path = {path}")]
    internal class SqlTemplateReader : IDisposable
    {

        #region Private Constants

        private const int StreamMarkSize = 2048;

        private const char SyntaxMark = '@';

        private const string GlobalPairCommentOpen = "/**";
        private const string GlobalPairCommentClose = "**/";

        /// <summary>
        /// Kept as a string so it can be used as a case label against the matched special word; the
        /// char form is compared against single characters.
        /// </summary>
        private const string SqlStringLiteralOpen = "'";
        private const char SqlStringLiteralClose = '\'';

        private const string SqlPairCommentOpen = "/*";
        private const string SqlPairCommentClose = "*/";

        private const string EncodingSyntax = "encoding";
        private const string IncludeSyntax = "include";

        #endregion

        #region Private Static Constants & Variables

        private static readonly Regex SyntaxLineRegex = new Regex(
            "^@(?<syntax>[a-z0-9-_]+)[\\s]+(?<argument>[^\\s]+(?:[\\s]+[^\\s]+)*)[\\s]*$", RegexOptions.Compiled);

        /// <summary>
        /// Blank or whitespace-only lines, and lines whose first column is '#' or "--", are skipped
        /// unless a literal or pair comment is still open.
        /// </summary>
        private static readonly Regex IgnoreLineRegex = new Regex(
            "^(?:[\\s]*$|#|--)", RegexOptions.Compiled);

        /// <summary>
        /// Matches from the start of the line. For "user.find = SELECT 1" the key is "user.find",
        /// and the match also covers the spaces around '=', so SQL text starts at "SELECT".
        /// </summary>
        private static readonly Regex KeyLineRegex = new Regex(
            "^(?<key>[^=\\s]+(?:[\\s]+[^=\\s]+)*)[\\s]*=[\\s]*", RegexOptions.Compiled);

        /// <summary>
        /// A line that starts with whitespace continues the current statement; any other line
        /// begins the next one.
        /// </summary>
        private static readonly Regex SqlLineRegex = new Regex(
            "^[\\s]+", RegexOptions.Compiled);

        /// <summary>
        /// Takes literal text up to the next lone quote; a doubled quote '' is consumed as an
        /// escaped quote. It can match zero characters, so it always succeeds.
        /// </summary>
        private static readonly Regex SqlInnerStringLiteralRegex = new Regex(
            "^(?:[^']|'')*", RegexOptions.Compiled);

        private static readonly Regex SqlSpecialStartWordRegex = new Regex(
            "[\\s]*(?<specialWord>--|'|/\\*)", RegexOptions.Compiled);

        #endregion

        #region Nested Class & Enumrator Implement

        /// <summary>
        /// Parser position. None means no statement is open, and Sql means the text of a statement
        /// is being collected. The other three mean an unfinished comment or literal, which may run
        /// across lines.
        /// </summary>
        private enum CursorState
        {
            None,
            GlobalPairComment,
            Sql,
            SqlStringLiteral,
            SqlPairComment
        }

        #endregion

        #region Private Readonly Variables

        /// <summary>
        /// Used only in log and error messages and the debugger view; it is not checked for null.
        /// </summary>
        private readonly string path;

        /// <summary>
        /// Wraps the caller's stream so that the bytes at the start can be replayed when the
        /// encoding is reset.
        /// </summary>
        private readonly MarkedStream stream;

        private readonly IncludeResolver resolver;

        #endregion

        #region Private Variables

        /// <summary>
        /// Replaced once by ResetEncoding; every other read goes through ReadLine.
        /// </summary>
        private StreamReader reader;

        /// <summary>
        /// One-line lookahead: holds the unindented line that ended the previous statement so the
        /// next ReadSqlStatementBlock call starts with it.
        /// </summary>
        private string pushBackLine;

        /// <summary>
        /// Number of the last line taken from the reader, counted from 1; it is not advanced when a
        /// pushed-back line is returned again.
        /// </summary>
        private long lineNumber;

        private bool alreadySetEncoding;

        /// <summary>
        /// Pending include, set by Include and cleared once NextSqlTemplateBlock has wrapped it in
        /// a block.
        /// </summary>
        private SqlTemplate includeSqlTemplate;

        #endregion

        #region Constructors

        /// <summary>
        /// SqlTemplateReaderオブジェクトをインスタンス化します。
        /// </summary>
        /// <param name="path">パス</param>
        /// <param name="stream">ストリーム</param>
        /// <param name="resolver">外部ファイル参照の資源を帰す遅延実行メソッドの参照</param>
        internal SqlTemplateReader(string path, Stream stream, IncludeResolver resolver)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }
            this.path = path;
            // Mark must be set before the StreamReader buffers anything, so that Reset can later
            // go back to the first byte.
            this.stream = new MarkedStream(stream, true, true);
            this.resolver = resolver;
            this.stream.Mark(MarkTarget.Read, StreamMarkSize);
            reader = new StreamReader(this.stream, Encoding.Default, true, StreamMarkSize);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern; the finalizer path in Dispose(false) has nothing to release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// 次のSQLブロックを取得します。
        /// </summary>
        /// <remarks>
        /// <note type="implement">
        /// 派生クラスにおいてオーバーライドされた場合は、
        /// 事前に(this相当の)基底クラスメソッドを呼び出す必要があります。
        /// </note>
        /// </remarks>
        /// <returns>
        /// SQLブロック、もしくは次のSQLブロックが存在しない場合は null。
        /// </returns>
        internal virtual SqlTemplateBlock NextSqlTemplateBlock()
        {
            // When an include is pending, the statement pass is skipped, so a run of statements
            // that ended at @include is returned first and the include follows on the next call.
            if (includeSqlTemplate == null)
            {
                // ストリームの終端になったら終了します
                if (reader.EndOfStream)
                {
                    return null;
                }

                // include指定がない普通のSQLクエリを読む
                var blocks = new List<SqlStatementBlock>();
                SqlStatementBlock block;
                // Reading stops either at end of stream or when an @include line makes
                // ReadSqlStatementBlock return null.
                while ((block = ReadSqlStatementBlockWithoutException()) != null)
                {
                    // 取得
                    blocks.Add(block);
                }
                // An empty list means the first line read was @include, or only ignorable lines
                // remained.
                if (blocks.Count > 0)
                {
                    return new SqlTemplateBlock(null, blocks, false);
                }
            }

            // Include指定された外部ファイルがある場合は、そのSQLテンプレート全体を１つのブロックとして返す
            // また、通常のSQLクエリの Include が存在せず、１つも返さなかった場合、一番最後にここで終了します
            if (includeSqlTemplate == null)
            {
                // Reached only when no statements were read and no include is pending; it is an
                // error unless the file has ended.
                if (reader.EndOfStream)
                {
                    return null;
                }
                throw new ZalriNiaException();
            }
            SqlTemplateBlock result;
            try
            {
                // The included template is both the block's source and its statement list, and the
                // true flag marks it as an include block.
                result = new SqlTemplateBlock(includeSqlTemplate, includeSqlTemplate, true);
            }
            finally
            {
                // Cleared in finally so a failing constructor does not make the same include come
                // back on the next call.
                includeSqlTemplate = null;
            }
            return result;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Disposeメソッドの処理を実行します。
        /// </summary>
        /// <param name="disposing">マネージド・オブジェクトがDisposeされる場合は true。ファイナライズされる場合は false。</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }
            try
            {
                // The stream is disposed in finally, so it is released even if disposing the
                // reader throws.
                reader.Dispose();
            }
            finally
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// A FileFormatException drops the partial statement, is logged, and reading restarts at
        /// the line after the faulty one. A faulty line is therefore skipped rather than ending the
        /// whole template.
        /// </summary>
        protected virtual SqlStatementBlock ReadSqlStatementBlockWithoutException()
        {
            SqlStatementBlock result;
            while (true)
            {
                try
                {
                    result = ReadSqlStatementBlock();
                    break;
                }
                catch (FileFormatException ex)
                {
                    Logging.Data.Error(LoggingTargets.Trace, Logging.DataSqlTemplateReaderFileFormatException, ex.Message);
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// SQLブロックを読み込みます。
        /// </summary>
        /// <returns>SQLブロック</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "OK, complex parser.")]
        protected virtual SqlStatementBlock ReadSqlStatementBlock()
        {
            // State, key and SQL builder are local, so each call parses exactly one statement;
            // only pushBackLine, lineNumber and the reader carry over between calls.
            var state = CursorState.None;

            // 読んだ行
            string line = null;

            // 目印
            int index = 0;

            // 目印を三項演算子でそのまま使おうとするとビルド出来ないフォロー
            int length = 0;

            // SQLステートメントのプロパティ。
            TextFileString property = null;

            // SQLステートメント
            TextFileStringBuilder sql = null;

            // SQLに空白を挿入するか
            var appendSpace = false;

            /* ステートマシンによる解析ループ */
            while (true)
            {
                // Each line is scanned from column 0; continuation lines then move past their
                // indentation below.
                index = 0;

                // 次の行が無い場合はループを抜けます
                if ((line = ReadLine()) == null)
                {
                    break;
                }
                // Inside an open literal or comment the line is kept even if it looks ignorable,
                // and the line break is restored as "\r\n" so the text crosses lines unchanged.
                if (state == CursorState.SqlStringLiteral || state == CursorState.SqlPairComment)
                {
                    line = "\r\n" + line;
                }
                else if (IgnoreLineRegex.IsMatch(line))
                {
                    continue;
                }
                // An unindented line while a statement is open belongs to the next statement,
                // which is why the current statement ends here.
                if (state == CursorState.Sql)
                {
                    Match m = SqlLineRegex.Match(line);
                    if (!m.Success)
                    {
                        // SQL行「ではない」場合はプロパティ行であるという認識なので、ループから抜けます。
                        // この前提から、ファイルエンコードを切替える場合は、一行目で必ず切替わっていなければならない処理になります。
                        // ･･･ ので、ResetEncodeの実装の繰り返し対応が不要
                        PushBack(line);
                        break;
                    }
                    else
                    {
                        // Skips the indentation and asks for one separating space, so "SELECT a"
                        // followed by "  FROM t" becomes "SELECT a FROM t".
                        index = m.Length;
                        appendSpace = true;
                    }
                }
                // Fixed per line; every branch below moves index forward and the scan stops when
                // it reaches this length.
                length = line.Length;

                /* 字句解析 */
                while (true)
                {
                    if (index == length)
                    {
                        break;
                    }
                    switch (state)
                    {
                        case CursorState.None:
                            // Directives are handled only when no statement is open; the whole
                            // line must match SyntaxLineRegex.
                            if (line[index] == '@')
                            {
                                Match m = SyntaxLineRegex.Match(line);
                                if (m.Success)
                                {
                                    // true の場合はブロックに追記する
                                    if (!EvalSyntax(m.Groups["syntax"].Value, m.Groups["argument"].Value))
                                    {
                                        // Returning null with no statement built ends the current
                                        // run in NextSqlTemplateBlock, so the include can be
                                        // emitted next.
                                        return null;
                                    }
                                }
                                else
                                {
                                    throw new FileFormatException(
                                        Utility.Format(Resources.FileFormat_SqlTemplate_InvalidSyntax, line.Substring(index)),
                                        path, lineNumber);
                                }
                                index = length;
                                continue;
                            }
                            // A file comment may span lines; while it is open nothing else on the
                            // line is parsed.
                            if (StartsWith(line, GlobalPairCommentOpen, index))
                            {
                                state = CursorState.GlobalPairComment;
                                index += GlobalPairCommentOpen.Length; // 目印分を読み飛ばし
                                continue;
                            }
                            // Any other non-ignored line opens a statement, using KeyLineRegex
                            // anchored at the start of the line.
                            Match m2 = KeyLineRegex.Match(line);
                            if (m2.Success)
                            {
                                property = new TextFileString(m2.Groups["key"].Value, lineNumber, 1);
                                index = m2.Index + m2.Length; // 行頭以前で = 記号が初出しなかった分と、= 記号の分を読み飛ばし
                            }
                            else
                            {
                                // = が無い場合はKeyが無いままで残っている文字全てを対象とするように調整
                                Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlTemplateReaderEqualNotFound,
                                    Resources.Log_Data_SqlTemplateReader_EqualNotFound, path, lineNumber);
                                // Without '=' the whole trimmed line becomes the key and the
                                // statement's SQL starts empty.
                                property = new TextFileString(line.TrimEnd(), lineNumber, 1);
                                index = length;
                            }
                            // Both the key and the SQL are positioned at column 1 of the key line;
                            // AppendSql sets the exact position of each piece later.
                            sql = new TextFileStringBuilder(new TextFilePosition(lineNumber, 1));
                            state = CursorState.Sql;
                            continue;

                        case CursorState.GlobalPairComment:
                            int endComment = IndexOf(line, GlobalPairCommentClose, index);
                            if (endComment != -1)
                            {
                                index = endComment + GlobalPairCommentClose.Length;
                                state = CursorState.None;
                                continue;
                            }
                            // なければこの行の終端まで読み飛ばし
                            index = length;
                            continue;

                        case CursorState.Sql:
                            // The text before the special mark is appended first, with the pending
                            // space if one is due.
                            Match m4 = SqlSpecialStartWordRegex.Match(line, index);
                            if (m4.Success)
                            {
                                // SQL文字列を切り出す
                                AppendSql(sql, line, index, m4.Index, lineNumber, ref appendSpace);
                                switch (m4.Groups["specialWord"].Value)
                                {
                                    case SqlStringLiteralOpen:
                                        sql.Append(m4.Value);
                                        index = m4.Index + m4.Length;
                                        state = CursorState.SqlStringLiteral;
                                        continue;
                                    case SqlPairCommentOpen:
                                        sql.Append(m4.Value);
                                        index = m4.Index + m4.Length;
                                        state = CursorState.SqlPairComment;
                                        continue;
                                }
                                // どちらでもない場合は、続行して最後までループ
                                index = length;
                                // Any other matched mark (the "--" line comment) also drops
                                // everything to the end of the line.
                                continue;
                            }
                            // No quote or comment on the rest of the line, so all of it is SQL.
                            AppendSql(sql, line, index, length, lineNumber, ref appendSpace);
                            index = length;
                            continue;

                        case CursorState.SqlStringLiteral:
                            // Literal text is appended verbatim through the overload without a
                            // space flag, so spaces inside quotes are never added or removed.
                            Match m5 = SqlInnerStringLiteralRegex.Match(line.Substring(index));
                            if (m5.Success)
                            {
                                AppendSql(sql, line, index, index + m5.Length, lineNumber);
                                index += m5.Length;
                            }
                            // The literal has not closed on this line, so the state stays
                            // SqlStringLiteral and the next line continues it after a "\r\n".
                            if (index >= length)
                            {
                                continue;
                            }
                            if (line[index] != SqlStringLiteralClose)
                            {
                                continue;
                            }
                            // After the closing quote no space is pending, so "'a'" followed by
                            // ",b" on the same line stays joined.
                            sql.Append(SqlStringLiteralClose);
                            ++index;
                            appendSpace = false;
                            state = CursorState.Sql;
                            continue;

                        case CursorState.SqlPairComment:
                            int endComment2 = IndexOf(line, SqlPairCommentClose, index);
                            if (endComment2 != -1)
                            {
                                endComment2 += SqlPairCommentClose.Length;
                                appendSpace = false; // コメント＝空白扱いにしているので、コメント毎で別々に見える様に明示的に指定
                                state = CursorState.Sql;
                            }
                            else
                            {
                                // なければこの行の終端まで読み飛ばし
                                endComment2 = length;
                            }
                            // Appended without the space flag, so a comment running across lines
                            // keeps its own breaks and spacing.
                            AppendSql(sql, line, index, endComment2, lineNumber);
                            index = endComment2;
                            continue;
                    }
                }
            }

            // Either the file ended or the next statement's line was pushed back; with no key line
            // seen, null tells the caller there is nothing more in this run.
            if (property != null)
            {
                return new SqlStatementBlock(property, sql.ToTextFileString(), path);
            }
            return null;
        }

        /// <summary>
        /// True only if search occurs exactly at startIndex; the shared IndexOf guard makes a short
        /// tail return false instead of throwing.
        /// </summary>
        private static bool StartsWith(string target, string search, int startIndex)
        {
            return IndexOf(target, search, startIndex) == startIndex;
        }

        /// <summary>
        /// 指定した部分文字列が、文字(列)に存在するかを比較して、存在する部分文字列の位置を返却します。
        /// </summary>
        /// <param name="target">文字(列)</param>
        /// <param name="search">部分文字列</param>
        /// <param name="startIndex">検索開始位置</param>
        /// <returns>
        /// 部分文字列の計算済み位置、それ以外は -1
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">startIndex が範囲外の値で存在している場合</exception>
        private static int IndexOf(string target, string search, int startIndex)
        {
            // Prevents an out-of-range start near the end of the line; too few characters left
            // means no match.
            if (target.Length < startIndex + search.Length)
            {
                return -1;
            }
            // Ordinal, so the comment marks are matched byte for byte, whatever the culture.
            return target.IndexOf(search, startIndex, StringComparison.Ordinal);
        }

        /// <summary>
        /// Appends with no separating space, for text inside literals and comments.
        /// </summary>
        private static void AppendSql(
            TextFileStringBuilder sql, string value, int startIndex, int endIndex, long lineNumber)
        {
            var whiteSpace = false;
            AppendSql(sql, value, startIndex, endIndex, lineNumber, ref whiteSpace);
        }

        private static void AppendSql(
            TextFileStringBuilder sql, string value, int startIndex, int endIndex, long lineNumber, ref bool appendSpace)
        {
            // An empty range changes neither the text nor the position, so a pending space stays
            // pending for the next real text.
            if (startIndex == endIndex)
            {
                return;
            }
            // The flag is consumed even when the builder is still empty, so a statement never
            // starts with a space.
            if (appendSpace)
            {
                if (sql.Length > 0)
                {
                    sql.Append(' ');
                }
                appendSpace = false;
            }
            // Columns are 1-based, so startIndex 4 is recorded as column 5 of lineNumber.
            sql.SetPosition(new TextFilePosition(lineNumber, startIndex + 1));
            sql.Append(value, startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// 読み込み行を返します、また読み込んだ行数を加算します。
        /// </summary>
        /// <returns>行文字列。</returns>
        private string ReadLine()
        {
            // A pushed-back line was already counted, so lineNumber stays unchanged.
            if (pushBackLine != null)
            {
                var line = pushBackLine;
                pushBackLine = null;
                return line;
            }
            // Incremented before reading so that lineNumber matches the line returned; at end of
            // stream it points one past the last line.
            lineNumber++;
            // nullになったときのために lineNumber インクリメント後にする
            return reader.ReadLine();
        }

        private void PushBack(string line)
        {
            // Holds one line only; a second PushBack before ReadLine would replace the first.
            pushBackLine = line;
        }

        /// <summary>
        /// 構文を評価します。
        /// </summary>
        /// <param name="syntax">構文名</param>
        /// <param name="argument">引数</param>
        /// <returns>読み込みを続行する場合は true、include の場合は false。</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase",
            Justification = "OK, Use lower case.")]
        private bool EvalSyntax(string syntax, string argument)
        {
            // Lower-cased before comparison; the regex has already limited the name to lower-case
            // letters, digits, '-' and '_'.
            switch (syntax.ToLowerInvariant())
            {
                case EncodingSyntax:
                    ResetEncoding(argument);
                    return true;
                case IncludeSyntax:
                    Include(argument);
                    return false;
            }
            // An unknown directive name is a format error, which
            // ReadSqlStatementBlockWithoutException logs before skipping the line.
            throw new FileFormatException(
                Utility.Format(Resources.FileFormat_SqlTemplate_UnknownSyntax, syntax), path, lineNumber);
        }

        /// <summary>
        /// 文字列から作成したエンコーディングオブジェクトから、新たなリーダをオープンします。
        /// </summary>
        /// <param name="encodingName">文字列</param>
        private void ResetEncoding(string encodingName)
        {
            // After a switch the rewound reader reads the @encoding line again; this early return
            // lets parsing go on instead of looping.
            if (alreadySetEncoding)
            {
                return;
            }
            alreadySetEncoding = true;
            if (lineNumber != 1)
            {
                throw new FileFormatException(
                    Resources.FileFormat_SqlTemplate_EncodingInvalidPosition, path, lineNumber);
            }
            // A length of -1 means the stream cannot go back to the mark, so the text cannot be
            // re-read in another encoding.
            if (stream.ReadPushBackLength == -1)
            {
                throw new FileFormatException(
                    Resources.FileFormat_SqlTemplate_CannotResetEncoding, path, lineNumber);
            }
            Encoding result;
            try
            {
                result = Encoding.GetEncoding(encodingName);
            }
            catch (ArgumentException ex)
            {
                throw new FileFormatException(
                    Utility.Format(Resources.FileFormat_SqlTemplate_InvalidEncodingName, encodingName), path, lineNumber, ex);
            }
            // If the requested encoding equals the default, the current reader is kept and nothing
            // is rewound.
            if (result.Equals(Encoding.Default))
            {
                return;
            }
            reader.Dispose();
            stream.Reset(MarkTarget.Read);
            Logging.Data.Debug(Logging.DataSqlTemplateReaderResetEncoding, Resources.Log_Data_SqlTemplateReader_ResetEncoding, path, result.WebName);
            reader = new StreamReader(stream, result, false); // 最初の StreamReader のコンストラクタで detectEncodingFromByteOrderMarks 引数に true を指定しているので、ここではダミー引数
            pushBackLine = null;
            // Reset to 0 so the next ReadLine counts the re-read first line as 1.
            lineNumber = 0L;
        }

        /// <summary>
        /// 外部ファイルのSQLテンプレートを参照します。
        /// </summary>
        /// <param name="includePath">参照先のパス</param>
        private void Include(string includePath)
        {
            Logging.Data.Debug(Logging.DataSqlTemplateReaderInclude, Resources.Log_Data_SqlTemplateReader_Include, includePath);
            // The resolver may parse another template; a null result is a hard error rather than a
            // logged format error.
            SqlTemplate sqlTemplate = resolver(includePath);
            if (sqlTemplate == null)
            {
                throw new ZalriNiaException(Resources.ZalriNia_SqlTemplate_IncludeResolveIsNull);
            }
            // Only stored here; Include returns and EvalSyntax reports false, so the block run
            // ends before NextSqlTemplateBlock hands the template out.
            includeSqlTemplate = sqlTemplate;
        }

        #endregion

    }
}
