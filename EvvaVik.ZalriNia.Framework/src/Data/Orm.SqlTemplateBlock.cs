using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Data {
    /// <summary>
    /// Sql 模板块。
    /// </summary>
    [DebuggerDisplay("{BlockType}")]
    internal class SqlTemplateBlock : INotifySqlTemplateChanged, IEnumerable<SqlStatementBlock>, IDisposable {
        /// <summary>
        /// 发布者。
        /// </summary>
        private readonly INotifySqlTemplateChanged publisher;
        
        /// <summary>
        /// 语句块集合。
        /// </summary>
        private readonly IEnumerable<SqlStatementBlock> statementBlocks;
        
        /// <summary>
        /// 负责释放语句块集合对象。
        /// </summary>
        private readonly bool disposeStatementBlocks;

        /// <summary>
        /// 获取 <see cref="SqlTemplateBlock"/> 类的实例。
        /// </summary>
        /// <param name="publisher">发布者。</param>
        /// <param name="statementBlocks">语句块集合。</param>
        /// <param name="disposeStatementBlocks">负责释放语句块集合对象。</param>
        internal SqlTemplateBlock(INotifySqlTemplateChanged publisher, IEnumerable<SqlStatementBlock> statementBlocks,
            bool disposeStatementBlocks) {
            // Publisher may be null, and then subscribing to SqlTemplateChanged does nothing. The
            // collection reference is kept as given, not copied.
            this.publisher = publisher;
            this.statementBlocks = statementBlocks;
            this.disposeStatementBlocks = disposeStatementBlocks;
        }

        /// <summary>
        /// <see cref="SqlTemplate"/> 内容改变通知。
        /// </summary>
        /// <remarks>此事件会在 <see cref="SqlTemplate"/> 实例状态改变内容被改变时发生。</remarks>
        public event EventHandler<NotifySqlTemplateChangedEventArgs> SqlTemplateChanged {
            add {
                // This class keeps no handler list of its own. Handlers are attached directly to
                // the publisher, so removal must pass the same delegate.
                if (publisher != null) publisher.SqlTemplateChanged += value;
            }
            remove {
                if (publisher != null) publisher.SqlTemplateChanged -= value;
            }
        }

        /// <summary>
        /// 获取语句块集合的描述，供调试器显示。
        /// </summary>
        /// <value>语句块集合的描述。</value>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", 
            Justification = "OK, For DebuggerDisplay.")]
        private string BlockType {
            get {
                // This is the debugger text. An included SqlTemplate shows its path, a list shows
                // its count, and anything else shows its type name. SqlTemplate is tested first.
                SqlTemplate sqlTemplate = statementBlocks as SqlTemplate;
                if (sqlTemplate != null) {
                    return "@include " + sqlTemplate.Path;
                }
                IList<SqlStatementBlock> list = statementBlocks as IList<SqlStatementBlock>;
                if (list != null) {
                    return "Count = " + list.Count;
                }
                return statementBlocks.GetType().Name;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// 释放该类实例所使用的资源。
        /// </summary>
        /// <remarks>
        /// 该方法会隐含调用 <see cref="Dispose(bool)" /> 方法并传递参数 <c>true</c>。
        /// </remarks>
        /// <seealso cref="Dispose(bool)"/>
        public void Dispose() {
            Dispose(true);
            // see: [Prevent Finalization if the Object has been Disposed]
            // http://msdn.microsoft.com/en-us/library/system.gc.suppressfinalize.aspx
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IEnumerable<IStatementBlock> Members
        /// <summary>
        /// 返回一个循环访问集合的枚举数。
        /// </summary>
        /// <returns>可用于循环访问集合的 <see cref="IEnumerator{T}"/>。</returns>
        public IEnumerator<SqlStatementBlock> GetEnumerator() {
            // Enumeration is delegated on every call, so changes to the wrapped collection show
            // through.
            return statementBlocks.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// 返回一个循环访问集合的枚举数。
        /// </summary>
        /// <returns>可用于循环访问集合的 <see cref="IEnumerator"/>。</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// 释放由 <see cref="SqlTemplateBlock"/> 使用的非托管资源，还可以另外再释放托管资源。
        /// </summary>
        /// <param name="disposing">如果为 <c>true</c> 则释放托管资源或非托管资源；如果为 <c>false</c> 则仅释放非托管资源。</param>
        protected virtual void Dispose(bool disposing) {
            // The wrapped collection is disposed only when this block owns it and the call comes
            // through Dispose(). A second Dispose call forwards to it again.
            if (!disposing || !disposeStatementBlocks) return;
            // An included SqlTemplate that the manager still holds is shared and stays usable.
            // Collections that do not implement IDisposable are left untouched.
            SqlTemplate sqlTemplate = statementBlocks as SqlTemplate;
            IDisposable disp = statementBlocks as IDisposable;
            if (sqlTemplate != null) SqlTemplateManager.DisposeIfNotExists(sqlTemplate);
            else if (disp != null) disp.Dispose();
        }
    }
}
