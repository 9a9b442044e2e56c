/*
 * A serializable dictionary with object keys and values for attaching extra data items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>附加数据项集合</summary>
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class TagCollection : Dictionary<object, object>
    {
        #region Constructors

        /// <summary>
        /// Creates an empty dictionary that uses the default key comparer.
        /// </summary>
        public TagCollection()
        {
        }

        /// <summary>
        /// Deserialization constructor, which lets serialized instances be restored through the
        /// Dictionary base.
        /// </summary>
        protected TagCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
