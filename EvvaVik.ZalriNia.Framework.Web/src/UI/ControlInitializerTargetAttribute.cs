/*
 * Declares an attribute with no data that may be applied only to classes and structs.
 */
using System;
using System.Web.UI;
namespace EvvaVik.ZalriNia.Framework.Web.UI {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class ControlInitializerTargetAttribute : Attribute {
        public ControlInitializerTargetAttribute() {
        }
    }
}
