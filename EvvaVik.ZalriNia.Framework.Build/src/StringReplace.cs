namespace EvvaVik.ZalriNia.Framework.Build {

    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Build.Framework;
    using Microsoft.Build.Utilities;

    /// <summary>
    /// Replace the text contents of the resource item in <see cref="ITaskItem"/>.
    /// </summary>
    public class StringReplace : Task {

        /// <summary>
        /// Gets input source files.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] sources;

        /// <summary>
        /// Gets output target files.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] outputs;

        /// <summary>
        /// Gets the list of the old value as string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] oldValues;

        /// <summary>
        /// Gets the list of the new value as string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ITaskItem[] newValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringReplace" /> class.
        /// </summary>
        public StringReplace() {
        }

        /// <summary>
        /// Gets or sets input source files.
        /// </summary>
        [Required]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] Sources {
            get { return this.sources; }
            set { this.sources = value; }
        }

        /// <summary>
        /// Gets or sets output target files.
        /// </summary>
        [Output]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] Outputs {
            get { return this.outputs; }
            set { this.outputs = value; }
        }

        /// <summary>
        /// Gets or sets the list of the old value as string.
        /// </summary>
        [Required]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] OldValues {
            get { return this.oldValues; }
            set { this.oldValues = value; }
        }

        /// <summary>
        /// Gets or sets the list of the new value as string.
        /// </summary>
        [Required]
        [SuppressMessage("Gendarme.Rules.Performance", "AvoidReturningArraysOnPropertiesRule", Justification = "OK. Must array.")]
        public ITaskItem[] NewValues {
            get { return this.newValues; }
            set { this.newValues = value; }
        }

        /// <summary>
        /// Replace the text contents of the <see cref="ITaskItem"/>.
        /// </summary>
        /// <returns>
        /// <see langword="True" /> if the task successfully executed, otherwise <see langword="false" />.
        /// </returns>
        public override bool Execute() {
            // OldValues and NewValues are paired by index. Two null lists count as equal, both
            // zero.
            if (StringReplace.GetItemCount(this.oldValues) != StringReplace.GetItemCount(this.newValues)) {
                Log.LogError(Properties.Resources.Log_StringReplace_InvalidOldAndNewValues, "OldValues", StringReplace.GetItemCount(this.oldValues), "NewValues", StringReplace.GetItemCount(this.newValues));
                return false;
            }

            // Outputs is always rebuilt with one entry per source. A null Sources gives an empty
            // array, not null.
            this.outputs = new ITaskItem[StringReplace.GetItemCount(this.sources)];
            if (outputs.Length == 0) {
                return true;
            }

            if (StringReplace.GetItemCount(this.oldValues) == 0) {
                // With no replacements, the same item instances are passed through, not copies.
                Array.Copy(this.sources, this.outputs, outputs.Length);
                return true;
            }

            for (int i = 0; i < sources.Length; i++) {
                ITaskItem item = sources[i];
                string itemSpec = item.ItemSpec;
                // Replacements run in list order, and each one sees the result of the one before.
                // For example, "a.js" with a→b and then b→c becomes "c.js". An empty old value
                // makes String.Replace throw.
                for (int j = 0; j < oldValues.Length; j++) {
                    itemSpec = itemSpec.Replace(oldValues[j].ItemSpec, newValues[j].ItemSpec);
                }
                ITaskItem replacedItem = new TaskItem(itemSpec);
                // The metadata is carried over, so only the ItemSpec differs from the source item.
                item.CopyMetadataTo(replacedItem);
                outputs[i] = replacedItem;
            }

            return true;
        }

        /// <summary>
        /// Gets count of <see cref="ITaskItem"/>.
        /// </summary>
        /// <param name="items">The collection of <see cref="ITaskItem"/>.</param>
        /// <returns>The number of elements contained in the <see cref="ITaskItem"/>.</returns>
        private static int GetItemCount(ITaskItem[] items) {
            return items == null ? 0 : items.Length;
        }
    }
}
