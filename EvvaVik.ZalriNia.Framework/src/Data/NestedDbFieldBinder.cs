/*
 * Binds a value reached through two member binders in sequence: fieldBinder1 reads or writes an
 * intermediate object on the bean, and fieldBinder2 reads or writes the value on that object.
 * Reading yields null when the intermediate object is null. Writing a non-null value creates the
 * intermediate object through any instance constructor and stores it first.
 */
namespace EvvaVik.ZalriNia.Framework.Data
{
	using System;
	using System.Reflection;

	using EvvaVik.ZalriNia.Framework.Properties;
	using EvvaVik.ZalriNia.Framework.Reflection;

	internal class NestedDbFieldBinder : IDbFieldBinder
	{
		private const BindingFlags BeanCreateBindingFlags =
			BindingFlags.NonPublic
			| BindingFlags.Public
			| BindingFlags.Instance;

		private readonly IDbFieldBinder fieldBinder1;
		private readonly IDbFieldBinder fieldBinder2;

		internal NestedDbFieldBinder( IDbFieldBinder fieldBinder1, IDbFieldBinder fieldBinder2 )
		{
			this.fieldBinder1 = fieldBinder1;
			this.fieldBinder2 = fieldBinder2;
		}

		public string Name
		{
			get
			{
				// The combined name is fieldBinder1.Name followed directly by fieldBinder2.Name,
				// with no separator.
				return this.fieldBinder1.Name + this.fieldBinder2.Name;
			}
		}

		public Type Type
		{
			get
			{
				// Reports the type of the value fieldBinder2 reads or writes.
				return this.fieldBinder2.Type;
			}
		}

		public bool CanRead
		{
			get
			{
				// Both steps must allow the access for the chain to allow it.
				return this.fieldBinder1.CanRead && this.fieldBinder2.CanRead;
			}
		}

		public bool CanWrite
		{
			get
			{
				return this.fieldBinder1.CanWrite && this.fieldBinder2.CanWrite;
			}
		}

		public object GetValue( object bean )
		{
			object fieldBean = GetFieldBean( bean );
			if( fieldBean == null )
			{
				return null;
			}

			return this.fieldBinder2.GetValue( fieldBean );
		}

		public void SetValue( object bean, object value )
		{
			// Writing still reads the intermediate object first, so fieldBinder1 must be readable
			// even for SetValue.
			object fieldBean = GetFieldBean( bean );
			if( fieldBean == null )
			{
				// Writing null where no intermediate object exists is a no-op, avoiding creating
				// an object only to hold a null.
				if( value == null )
				{
					return;
				}

				if( !this.fieldBinder1.CanWrite )
				{
					throw new ArgumentException( Utility.Format( Resources.Argument_MemberIsReadOnly, this.fieldBinder1.Name ) );
				}

				// Uses public and non-public instance constructors of fieldBinder1.Type.
				fieldBean = InstanceCreator.Invoke<object>( this.fieldBinder1.Type, BeanCreateBindingFlags, null, null );

				this.fieldBinder1.SetValue( bean, fieldBean );
			}

			this.fieldBinder2.SetValue( fieldBean, value );
		}

		private object GetFieldBean( object bean )
		{
			if( !this.fieldBinder1.CanRead )
			{
				throw new ArgumentException( Utility.Format( Resources.Argument_CannotGetMemberValue, this.fieldBinder1.Name ) );
			}

			return this.fieldBinder1.GetValue( bean );
		}
	}
}
