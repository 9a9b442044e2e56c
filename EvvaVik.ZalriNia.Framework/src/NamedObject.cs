namespace EvvaVik.ZalriNia.Framework {
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A unique object that shows its name, for keys and markers that must not equal any other
    /// value.
    /// </summary>
    [DebuggerDisplay("{name}")]
    public sealed class NamedObject {
        private readonly string name;

        public NamedObject(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            this.name = name;
        }

        public override string ToString() {
            return name;
        }
    }
}
