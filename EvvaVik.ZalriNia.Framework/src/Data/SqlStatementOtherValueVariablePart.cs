/*
 * Writes the option text as a literal when the builder reports that the named variable exists, and
 * an empty string otherwise; the variable's own value is never printed.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data
{
  [Serializable]
  public class SqlStatementOtherValueVariablePart : SqlStatementVariablePart
  {
    public const Char SyntaxChar = '+';
    public SqlStatementOtherValueVariablePart(String name, Boolean oneTimeExpansion, String option)
        : base(name, oneTimeExpansion, SyntaxChar, option) { }
    protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
    {
      writer.AppendLiteral(builder.Exists(this.Name) ? this.Option : String.Empty);
    }
  }
}
