/*
 * Shares one lazily created object among several users. The first AddReference builds it with the
 * create delegate, and each call returns a ReferenceHandle. When the last handle is disposed, the
 * dispose delegate receives the object and the slot is cleared. All count changes happen under one
 * lock, so creation and disposal each run once per rise of the count from zero and fall back to
 * zero.
 */
using System;
using System.Diagnostics;
using EvvaVik.ZalriNia.Framework.Properties;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>Reference Counter.</summary>
    [DebuggerDisplay(@"\{Counter = {counter}\}")]
    public class ReferenceCounter<T> {
        private readonly CreateObjectDelegate<T> createObject;
        private readonly DisposeObjectDelegate<T> disposeObject;
        private readonly Object syncRoot = new Object();
        private Int32 counter;
        private T target;

        public ReferenceCounter(CreateObjectDelegate<T> createObject, DisposeObjectDelegate<T> disposeObject) {
            this.createObject = createObject;
            this.disposeObject = disposeObject;
        }

        public ReferenceHandle<T> AddReference() {
            lock (this.syncRoot) {
                // With no create delegate the target stays default(T), and every handle then
                // carries that default.
                if ((this.counter == 0) && (this.createObject != null)) {
                    this.target = this.createObject();
                }

                this.counter++;

                return new ReferenceHandle<T>(this, this.target);
            }
        }

        /// <summary>
        /// Called from ReferenceHandle.Dispose. Releasing while the count is already zero throws
        /// instead of letting the count go negative.
        /// </summary>
        internal void ReleaseReference() {
            lock (this.syncRoot) {
                if (this.counter == 0) {
                    throw new InvalidOperationException(Resources.InvalidOperation_ReferenceCounter_InvalidReferenceCount);
                }

                this.counter--;

                if (this.counter > 0) {
                    return;
                }

                if (this.disposeObject != null) {
                    this.disposeObject(this.target);
                }

                this.target = default(T);
            }
        }
    }
}
