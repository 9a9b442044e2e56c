/*
 * Marker attribute with no data, allowed only on properties and fields.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data {

    [ AttributeUsage ( AttributeTargets.Property | AttributeTargets.Field ) ]
    public sealed class DbSchemaAttribute : Attribute {

        public DbSchemaAttribute () {
        }
    }
}
