/*
 * Element is the zero member, so it is the default kind.
 */
namespace EvvaVik.ZalriNia.Framework.Xml {
	public enum XmlMemberType {
		Element,
		Attribute,
		Xml,
		Text,
		LineNumber,
		LinePosition
	}
}
