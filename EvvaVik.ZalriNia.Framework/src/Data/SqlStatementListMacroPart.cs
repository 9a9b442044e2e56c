/*
 * Expands a list macro into references to matching statement parameters: the argument gives a
 * wildcard name pattern plus prefix, separator and suffix texts, and at print time each key in the
 * build option's parameter values that matches is written as "@key". For example "|@id*| IN (|,
 * |)" with keys id1 and id2 prints " IN (@id1, @id2)"; when no key matches, nothing is printed,
 * not even the prefix or suffix.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

using EvvaVik.ZalriNia.Framework.Diagnostics;

namespace EvvaVik.ZalriNia.Framework.Data
{
  [Serializable]
  public class SqlStatementListMacroPart : SqlStatementMacroPart
  {
    public const string MacroName = "list";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Regex parameter;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly String prefix;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly String separator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly String suffix;
    /// <summary>
    /// The first character is a caller-chosen delimiter that must appear three more times; the
    /// parameter may not contain @, $, = or whitespace, and whitespace before the next delimiter is
    /// dropped. Everything after the third delimiter, later delimiters included, becomes the
    /// suffix.
    /// </summary>
    private static readonly Regex ListMacroArgumentParserRegex = new Regex(@"^(?<c>.)@(?<parameter>[^@$=\s]+?)\s*\k<c>(?<prefix>.*?)\k<c>(?<separator>.*?)\k<c>(?<suffix>.*)$", RegexOptions.Compiled);
    private static readonly char[] ParameterSpecialChars = { '?', '*' };
    public SqlStatementListMacroPart(String argument)
      : base(MacroName + argument)
    {
      if (argument == null)
        throw new ArgumentNullException("argument");

      Match match = ListMacroArgumentParserRegex.Match(argument);
      if (!match.Success)
      {
        throw new FormatException(Utility.Format(
          EvvaVik.ZalriNia.Framework.Properties.Resources.Format_SqlStatementListMacroPart_InvalidArgumens,
          argument));
      }
      String rawParameter = match.Groups["parameter"].Value;
      StringBuilder parameterBuilder = new StringBuilder(rawParameter.Length + 20);
      parameterBuilder.Append('^');
      // The switch expects '?' and '*' to arrive as segments of their own; '?' becomes any single
      // character, '*' a lazy run of characters, and other text is escaped, so "id*" becomes
      // ^id.*?$ and must match a whole key.
      foreach (String segment in new StringTokenizer(rawParameter, ParameterSpecialChars, true))
      {
        switch (segment)
        {
          case "?":
            parameterBuilder.Append('.');
            break;
          case "*":
            parameterBuilder.Append(".*?");
            break;
          default:
            parameterBuilder.Append(Regex.Escape(segment));
            break;
        }
      }
      parameterBuilder.Append('$');
      this.parameter = new Regex(parameterBuilder.ToString());
      this.prefix = match.Groups["prefix"].Value;
      this.separator = match.Groups["separator"].Value;
      this.suffix = match.Groups["suffix"].Value;
    }
    public Regex Parameter
    {
      get { return this.parameter; }
    }
    public String Prefix
    {
      get { return this.prefix; }
    }
    public String Separator
    {
      get { return this.separator; }
    }
    public String Suffix
    {
      get { return this.suffix; }
    }
    protected internal override bool NeedParameter(SqlStatementBuilder builder, bool includeVariablePart)
    {
      return true;
    }

    protected internal override void Print(SqlStatementBuilder builder, SqlStatementWriter writer)
    {
      Boolean appended = false;
      // Keys come in the dictionary's enumeration order; the first match is preceded by the prefix
      // and each later one by the separator.
      foreach (String key in builder.SqlStatementBuildOption.SqlStatementParameterValues.Keys)
      {
        if (parameter.IsMatch(key))
        {
          if (!appended)
          {
            writer.AppendLiteral(prefix);
            appended = true;
          }
          else
          {
            writer.AppendLiteral(separator);
          }
          writer.AppendLiteral("@" + key);
        }
      }
      if (appended)
      {
        writer.AppendLiteral(suffix);
      }
    }
  }
}
