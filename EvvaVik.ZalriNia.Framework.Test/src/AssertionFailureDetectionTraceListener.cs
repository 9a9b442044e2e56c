/*
 * Turns assertion failures reported to trace listeners into NUnit test failures. Fail runs the
 * base handling and then calls Assert.Fail, while ordinary Write and WriteLine output is dropped.
 */
using System;
using System.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Assertion Faileが発生した場合にテストを不成功として実施するトレースリスナです。
    /// </summary>
    public class AssertionFailureDetectionTraceListener : TraceListener
    {
        private readonly bool debuggerIsAttached;

        /// <summary>
        /// 新規にインスタンスを初期化します。
        /// </summary>
        public AssertionFailureDetectionTraceListener()
        {
            this.debuggerIsAttached = Debugger.IsAttached;
        }

        /// <summary>
        /// Assertion Faileが発生したときにトレースする相対的な情報を書き込みます。
        /// </summary>
        /// <param name="message">Fail時に書き込むメッセージ</param>
        /// <param name="detailMessage">Fail時に書き込む詳細なメッセージ</param>
        public override void Fail(string message, string detailMessage)
        {
            base.Fail(message, detailMessage);
            // With message "x" and detail "y" the text is "ASSERTION FAILED: x", a newline and
            // "y"; a null detail leaves only the message. Assert.Fail throws, which ends the
            // running test.
            NUnit.Framework.Assert.Fail("ASSERTION FAILED: " + (detailMessage != null ? message + Environment.NewLine + detailMessage : message));
        }

        /// <inheritdoc/>
        public override void Write(string message)
        {
        }

        /// <inheritdoc/>
        public override void WriteLine(string message)
        {
        }
    }
}
