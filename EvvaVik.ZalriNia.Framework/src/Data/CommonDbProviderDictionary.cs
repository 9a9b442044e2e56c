/*
 * Exposes a read-only mapping from string keys to ICommonDbProvider instances, built on the base
 * ReadOnlyDictionary. Only an internal constructor exists, so instances come from inside this
 * assembly, which passes in an already filled dictionary.
 */
#region Using Directives

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using System.Security;

using EvvaVik.ZalriNia.Framework.Collection;

#endregion

namespace EvvaVik.ZalriNia.Framework.Data
{
    /// <summary>
    /// The debugger shows only the entry count, taken from the base class's Count.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public class CommonDbProviderDictionary
        : ReadOnlyDictionary<string, ICommonDbProvider>
    {
        ///////////////////////////////////////////////////////////////////////////////
        // constructors and finalizer
        ///////////////////////////////////////////////////////////////////////////////

        internal CommonDbProviderDictionary(IDictionary<string, ICommonDbProvider> dictionary)
            : base(dictionary)
        {

        }
    }
}
