/*
 * Marks a type as a CSV bean; CsvBeanInfo rejects types that lack it.
 */
namespace EvvaVik.ZalriNia.Framework.Csv {

	using System;


	[AttributeUsage(AttributeTargets.Class
		 | AttributeTargets.Struct
		 | AttributeTargets.Interface)]
	public sealed class CsvBeanAttribute : Attribute {

		public CsvBeanAttribute() {
		}
	}
}
