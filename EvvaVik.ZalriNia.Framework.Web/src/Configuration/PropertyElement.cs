/*
 * Holds a named configuration value: the name is the element's required key attribute and the
 * value is a required VariableString, both stored and read through the element's indexer under the
 * "name" and "value" attribute names.
 */
#region Namespaces

using System.Configuration;
using System.Diagnostics;

using EvvaVik.ZalriNia.Framework.Configuration;
using EvvaVik.ZalriNia.Framework.Text;

#endregion

namespace EvvaVik.ZalriNia.Framework.Web.Configuration
{
  /// <summary>
  /// The escaped braces show as literal braces, so a pair displays as {Name = host Value = x}.
  /// </summary>
  [ DebuggerDisplay ( @"\{Name = {Name} Value = {Value}\}" ) ]
  public class PropertyElement : GenericConfigurationElement<string>
  {
    #region Constant declarations

    private const string NameAttributeName = "name";
    private const string ValueAttributeName = "value";

    #endregion

    #region Constructors

    public PropertyElement ()
    {
    }

    public PropertyElement ( string elementName )
    {
      // Only the name is set, and the required value stays unset until it is assigned.
      Name = elementName;
    }

    public PropertyElement ( string name, VariableString value )
    {
      Name = name;

      Value = value;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// IsKey makes the name this element's key within a configuration collection.
    /// </summary>
    [ ConfigurationProperty ( NameAttributeName, IsKey = true, IsRequired = true ) ]
    public string Name
    {
      get { return ( string ) this [ NameAttributeName ]; }

      set { this [ NameAttributeName ] = value; }
    }

    [ ConfigurationProperty ( ValueAttributeName, IsRequired = true ) ]
    public VariableString Value
    {
      get { return ( VariableString ) this [ ValueAttributeName ]; }

      set { this [ ValueAttributeName ] = value; }
    }

    #endregion
  }
}
