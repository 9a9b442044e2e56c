/*
 * Configuration element that holds one required "type" attribute, turned from a type name into a
 * Type by TypeNameConverter and checked by SubclassTypeValidator against T. The property must be
 * registered on an element before it is read or set, which both Init and the Type constructor do.
 * The collection keys its elements by that Type and accepts add, remove and clear entries.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace EvvaVik.ZalriNia.Framework.Configuration
{
	[DebuggerDisplay(@"{Type.Name}")]
	public class TypeElement<T> : AnonymouseParameterGenericConfigurationElement<Type>
	{
		/// <summary>
		/// Shared by all instances of one closed TypeElement&lt;T&gt;; IsRequired makes an element
		/// without the attribute fail to load.
		/// </summary>
		static readonly ConfigurationProperty TypeProperty = new ConfigurationProperty(
			TypeAttributeName,
			typeof (Type),
			null,
			new TypeNameConverter(),
			new SubclassTypeValidator(typeof (T)),
			ConfigurationPropertyOptions.IsRequired);
		const string TypeAttributeName = "type";

		public TypeElement()
		{
		}

		public TypeElement(Type type)
		{
			// The property is added before it is set; Init adds it only for elements that the
			// configuration system creates.
			AddFixedProperty(TypeProperty);
			Type = type;
		}

		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "OK, 'Type' is simple.")]
		public Type Type
		{
			get { return (Type) this[TypeProperty]; }
			set { this[TypeProperty] = value; }
		}

		protected override void Init()
		{
			AddFixedProperty(TypeProperty);

			base.Init();
		}
	}

	[DebuggerDisplay(@"Count = {Count}")]
	public class TypeElementCollection<TElement, TType> : GenericConfigurationElementCollection<Type, TElement>
		where TElement : TypeElement<TType>, new()
	{
		public TypeElementCollection()
		{
		}

		public override ConfigurationElementCollectionType CollectionType
		{
			get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
		}

		protected override bool ThrowOnDuplicate
		{
			get { return false; }
		}

		protected override Type GetRawElementKey(TElement element)
		{
			return element.Type;
		}
	}
}
