/*
 * Describes a schema source by namespace and base URI strings, compares itself with an absolute
 * Uri through IsSameAs, and returns a Stream from CreateStream. The URI members stay strings,
 * following System.Xml naming, hence the suppressed analyzer rules.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Xml {
	public interface IXmlSchemaEntry {
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "OK, Same as System.Xml.")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
		string NamespaceURI {
			get;
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", Justification = "OK, Same as System.Xml.")]
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "OK, Same as System.Xml.")]
		string BaseURI {
			get;
		}

		bool IsSameAs(Uri absoluteUri);
		Stream CreateStream();
	}
}
