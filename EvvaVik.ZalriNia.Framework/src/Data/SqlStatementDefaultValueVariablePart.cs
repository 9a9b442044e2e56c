/*
 * Prints the named variable through the writer and, when appending it does not return Success,
 * writes the option text as a literal in its place, so the option acts as a fallback value.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data
{
  [Serializable]
  public class SqlStatementDefaultValueVariablePart : SqlStatementVariablePart
  {
    public const Char SyntaxChar = '-';
    public SqlStatementDefaultValueVariablePart(String name, Boolean oneTimeExpansion, String option)
        : base(name, oneTimeExpansion, SyntaxChar, option) { }
    protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
    {
      if (writer.AppendVariable(this.Name, this.OneTimeExpansion, true) != SqlStatementAppendResult.Success)
      {
        writer.AppendLiteral(this.Option);
      }
    }
  }
}
