/*
 * Pairs two non-null types as an immutable key with value equality, so separate instances built
 * from the same pair compare equal and hash alike. Both operators and Equals end in the same
 * field-by-field comparison.
 */
namespace EvvaVik.ZalriNia.Framework.ComponentModel.Configuration
{
  using System;
  using System.Diagnostics;

  [DebuggerDisplay( @"\{Target = {target} Other = {other}\}" )]
  public sealed class TypeConverterIdentity
  {
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private readonly Type target;
    [DebuggerBrowsable( DebuggerBrowsableState.Never )]
    private readonly Type other;

    public TypeConverterIdentity( Type target, Type other )
    {
      if ( ( object )target == null )
      {
        throw new ArgumentNullException( "target" );
      }
      if ( ( object )other == null )
      {
        throw new ArgumentNullException( "other" );
      }

      this.target = target;
      this.other = other;
    }

    public Type Target
    {
      get
      {
        return target;
      }
    }

    public Type Other
    {
      get
      {
        return other;
      }
    }

    public static bool operator ==( TypeConverterIdentity o1, TypeConverterIdentity o2 )
    {
      // With o1 null the result is true only when o2 is also null; otherwise Equals decides, and
      // it returns false for a null o2.
      if ( !object.ReferenceEquals( o1, null ) )
      {
        return o1.Equals( o2 );
      }

      return object.ReferenceEquals( o2, null );
    }

    public static bool operator !=( TypeConverterIdentity o1, TypeConverterIdentity o2 )
    {
      return !( o1 == o2 );
    }

    public override int GetHashCode()
    {
      // XOR is symmetric, so (A, B) and (B, A) hash alike while Equals tells them apart.
      return target.GetHashCode() ^ other.GetHashCode();
    }

    public override bool Equals( object obj )
    {
      TypeConverterIdentity ti = obj as TypeConverterIdentity;
      // This uses the overloaded operator; a null ti reaches ReferenceEquals, so it does not
      // recurse.
      if ( ti == null )
      {
        return false;
      }

      return target == ti.target && other == ti.other;
    }

    public override string ToString()
    {
      return Utility.Format( "Target = {0}, Other = {1}", target, other );
    }
  }
}
