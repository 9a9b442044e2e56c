using System.Collections.Generic;
using System.Reflection;

namespace EvvaVik.ZalriNia.Framework.Test
{
    /// <summary>
    /// Represents the collection of data stores constraints.
    /// </summary>
    public static class Stores
    {
        /// <summary>
        /// Returns a constraint that tests for data store evaluation state expectations.
        /// </summary>
        /// <param name="assembly">An <see cref="System.Reflection.Assembly"/> containing the specified resource name.</param>
        /// <param name="resourceName">The name of  data store file to be loaded.</param>
        /// <returns>A constraint that can be applied to an actual value.</returns>
        public static SameDataStoresConstraint SameAs(Assembly assembly, string resourceName)
        {
            // Same as the overload below but without variables to set before evaluation.
            return new SameDataStoresConstraint(assembly, resourceName);
        }

        /// <summary>
        /// Returns a constraint that tests for data store evaluation state expectations.
        /// </summary>
        /// <param name="assembly">An <see cref="System.Reflection.Assembly"/> containing the specified resource name.</param>
        /// <param name="resourceName">The name of  data store file to be loaded.</param>
        /// <param name="variables">An <see cref="System.Collections.Generic.IDictionary{K,V}"/> dictionary containing a set of variables and their delegate to be initialized before evaluation.</param>
        /// <returns>A constraint that can be applied to an actual value.</returns>
        public static SameDataStoresConstraint SameAs(Assembly assembly, string resourceName, IDictionary<string, object> variables)
        {
            // The variables are handed to the constraint as given; the resource is looked up in
            // the given assembly by this name.
            return new SameDataStoresConstraint(assembly, resourceName, variables);
        }
    }
}
