/*
 * Prints the named variable only when a condition on statement parameter values holds, and
 * otherwise an optional alternative literal. The option holds leading flags, a list of parameter
 * names, then ':' and the alternative. '!' makes the variable print when no listed parameter is
 * set, and '+' counts a present key as set even when its value is null or DBNull. When no names
 * are listed, they are taken from the @name references in the resolved variable text.
 */
using System;
using System.Text.RegularExpressions;

using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data
{
  [Serializable]
  public class SqlStatementParameterVariablePart : SqlStatementVariablePart
  {
    public const Char SyntaxChar = '@';
    private const Char NegativeSubSyntaxChar = '!';
    private const Char IgnoreValueSubSyntaxChar = '+';
    private static readonly Regex ParameterRegex = new Regex(@"@(?<name>[\w]+)", RegexOptions.Compiled);
    private static readonly Char[] OptionSeparatorChars = { ',', '\t', '\r', '\n', ' ' };
    public SqlStatementParameterVariablePart(String name, Boolean oneTimeExpansion, String option)
        : base(name, oneTimeExpansion, SyntaxChar, option) { }
    protected internal override Boolean NeedParameter(SqlStatementBuilder builder, Boolean includeVariablePart)
    {
      return true;
    }
    protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
    {
      // An unknown variable is logged and skipped, and the alternative is not written either.
      if (!builder.Exists(Name))
      {
        Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlStatementParameterVariablePartWarning, EvvaVik.ZalriNia.Framework.Properties.Resources.Log_Data_SqlStatementParameterVariablePart_Warning, Name);
        return;
      }
      String rawOption = Option;
      String[] switches;
      Boolean requiredSet = true;
      Boolean needValueCheck = true;
      // Only the first two ':'-separated pieces are used, so "!id:1=1" gives the condition "!id"
      // and the alternative "1=1".
      String[] rawOptions = String.IsNullOrEmpty(rawOption) ? null : rawOption.Split(':');
      String parameterCondition = rawOptions != null && rawOptions.Length > 0 ? rawOptions[0] : null;
      String alternative = rawOptions != null && rawOptions.Length > 1 ? rawOptions[1] : null;
      Boolean scanning = true;
      // Flags and whitespace are consumed one character at a time; "! +a b" clears both
      // requiredSet and needValueCheck and leaves "a b". The continue skips the Substring, and the
      // cleared scanning flag ends the loop.
      while (scanning && !String.IsNullOrEmpty(parameterCondition))
      {
        switch (parameterCondition[0])
        {
          case '\t':
          case '\n':
          case '\r':
          case ' ':
            break;
          case NegativeSubSyntaxChar:
            requiredSet = false;
            break;
          case IgnoreValueSubSyntaxChar:
            needValueCheck = false;
            break;
          default:
            scanning = false;
            continue;
        }
        parameterCondition = parameterCondition.Substring(1);
      }
      if (String.IsNullOrEmpty(parameterCondition))
      {
        // A resolved text such as "id = @id AND x = @x" yields the names id and x; with no
        // references, a warning is logged and nothing is printed.
        MatchCollection parameterNames = ParameterRegex.Matches(builder.Resolve(this.Name, this.OneTimeExpansion, false, true));
        if (parameterNames.Count == 0)
        {
          Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlStatementParameterVariablePartParameterNotFound, EvvaVik.ZalriNia.Framework.Properties.Resources.Log_Data_SqlStatementParameterVariablePart_ParameterNotFound, Name);
          return;
        }
        switches = new String[parameterNames.Count];
        Int32 i = 0;
        foreach (Match match in parameterNames)
        {
          switches[i++] = match.Groups["name"].Value;
        }
      }
      else
      {
        switches = parameterCondition.Split(OptionSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
      }
      SqlStatementParameterValueDictionary sqlStatementParameterValues =
          builder.SqlStatementBuildOption.SqlStatementParameterValues;
      Object parameterValue;
      Boolean anyParameterSet = false;
      // A missing key counts as unset, and the loop stops at the first parameter that counts as
      // set.
      foreach (String parameterName in switches)
      {
        if (sqlStatementParameterValues.TryGetValue(parameterName, out parameterValue))
        {
          if (!needValueCheck || (parameterValue != null && parameterValue != DBNull.Value))
          {
            anyParameterSet = true;
            break;
          }
        }
      }
      // For "!id:1=0" with id null, nothing counts as set, which equals the cleared requiredSet,
      // so the variable prints and "1=0" does not.
      if (anyParameterSet == requiredSet)
      {
        if (writer.AppendVariable(Name, OneTimeExpansion, true) == SqlStatementAppendResult.NotFound)
        {
          Logging.Data.Warning(LoggingTargets.Trace, Logging.DataSqlStatementNormalVariablePartWarning, EvvaVik.ZalriNia.Framework.Properties.Resources.Log_Data_SqlStatementNormalVariablePart_Warning, Name);
        }
      }
      else if (!String.IsNullOrEmpty(alternative))
      {
        writer.AppendLiteral(alternative);
      }
    }
  }
}
