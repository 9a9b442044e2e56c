/*
 * Disposable token for one counted reference. The first Dispose releases one count on its
 * ReferenceCounter, later Dispose calls do nothing, and reading Target after disposal throws.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.ComponentModel {
    /// <summary>Reference Handle.</summary>
    public sealed class ReferenceHandle<T> : IDisposable {
        private readonly ReferenceCounter<T> referenceCounter;
        private readonly T target;
        private Boolean alreadyDisposed;

        internal ReferenceHandle(ReferenceCounter<T> referenceCounter, T target) {
            this.referenceCounter = referenceCounter;
            this.target = target;
        }

        public T Target {
            get {
                if (this.alreadyDisposed) {
                    throw new ObjectDisposedException(null);
                }

                return this.target;
            }
        }

        public void Dispose() {
            if (this.alreadyDisposed) {
                return;
            }

            // The flag is set before releasing, so the handle counts as disposed even if
            // ReleaseReference throws, and a second Dispose cannot release twice.
            this.alreadyDisposed = true;
            this.referenceCounter.ReleaseReference();
        }
    }
}
