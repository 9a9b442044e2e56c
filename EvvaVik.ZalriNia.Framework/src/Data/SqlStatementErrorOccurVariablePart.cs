/*
 * Prints the named variable through the writer and throws VariableNotFoundException, carrying the
 * name and option, only when the writer reports NotFound; any other unsuccessful result passes
 * silently.
 */
using System;

namespace EvvaVik.ZalriNia.Framework.Data
{
  [Serializable]
  public class SqlStatementErrorOccurVariablePart : SqlStatementVariablePart
  {
    public const Char SyntaxChar = '?';
    public SqlStatementErrorOccurVariablePart(String name, Boolean oneTimeExpansion, String option)
        : base(name, oneTimeExpansion, SyntaxChar, option) { }
    protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
    {
      if (writer.AppendVariable(this.Name, this.OneTimeExpansion, true) == SqlStatementAppendResult.NotFound)
      {
        throw new VariableNotFoundException(this.Name, this.Option);
      }
    }
  }
}
