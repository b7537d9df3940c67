// Part of the SQL Server Compact stand-in (see SqlCeConnection.cs): how values and T-SQL text
// cross over to SQLite.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeValues
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";
        private static readonly Regex DateText = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d+)?$");

        internal static string ToDbText(DateTime value)
        {
            return value.ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        internal static DateTime ParseDbText(string text)
        {
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A .NET value as SQLite stores it: GUIDs as lower-case text (so Guid and string
        /// parameters match), dates as sortable text, enums and bools as numbers.
        /// </summary>
        internal static object ToDb(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is Guid) return value.ToString();
            if (value is DateTime) return ToDbText((DateTime)value);
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Enum) return Convert.ToInt64(value);
            if (value is float) return (double)(float)value;
            // decimal is stored as a double, so digits past double precision are lost, unlike SQL
            // Server Compact, which keeps numeric and money values exact.
            if (value is decimal) return (double)(decimal)value;
            if (value is byte || value is short || value is int || value is long || value is ushort || value is uint) return Convert.ToInt64(value);
            return value;
        }

        /// <summary>The .NET type SQL Server Compact gives a column of this declared type.</summary>
        internal static Type TypeOf(string declaredType)
        {
            string type = (declaredType ?? "").ToLowerInvariant();
            int paren = type.IndexOf('(');
            if (paren >= 0) type = type.Substring(0, paren);
            switch (type.Trim())
            {
                case "int": case "integer": return typeof(int);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bigint": return typeof(long);
                case "bit": return typeof(bool);
                case "datetime": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "nvarchar": case "nchar": case "ntext": case "text": case "varchar": return typeof(string);
                // Types not listed, such as numeric or money, map to null, so FromDb hands back
                // SQLite's double or long (narrowed to int when it fits) rather than the decimal
                // SQL Server Compact gives.
                default: return null;
            }
        }

        /// <summary>A stored value back as SQL Server Compact types it.</summary>
        internal static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (type == null)
            {
                // Expressions (COUNT, CASE, CAST, DATEADD, GETDATE) have no declared type.
                if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
                string text = value as string;
                if (text != null && DateText.IsMatch(text)) return ParseDbText(text);
                return value;
            }
            if (type == typeof(Guid))
            {
                if (value is Guid) return value;
                byte[] bytes = value as byte[];
                return bytes != null ? new Guid(bytes) : new Guid(value.ToString());
            }
            if (type == typeof(DateTime))
                return value is DateTime ? value : ParseDbText(value.ToString());
            if (type == typeof(string))
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool) && value is string)
                return bool.Parse((string)value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static readonly Regex Top = new Regex(@"\bTOP\s*\(\s*(\d+)\s*\)|\bTOP\s+(\d+)", RegexOptions.IgnoreCase);
        private static readonly Regex DateAddUnit = new Regex(@"\bDATEADD\s*\(\s*([A-Za-z]+)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex DeleteWithoutFrom = new Regex(@"^\s*DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase);
        private static readonly Regex Identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex TextType = new Regex(@"\b(nvarchar\s*\(\s*\d+\s*\)|nchar\s*\(\s*\d+\s*\)|ntext|uniqueidentifier)", RegexOptions.IgnoreCase);
        private static readonly Regex Ddl = new Regex(@"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Rewrites the T-SQL that the suite sends into SQLite's dialect, and names every
        /// parameter it uses (in lower case) in <paramref name="parameters"/>.
        /// </summary>
        internal static string Translate(string sql, System.Collections.Generic.List<string> parameters)
        {
            string text = sql.Replace("@@IDENTITY", "last_insert_rowid()").Replace("@@identity", "last_insert_rowid()");
            StringBuilder result = new StringBuilder();
            // Outside string literals: '+' next to a literal joins strings, @names are parameters.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'')
                {
                    int end = i + 1;
                    while (end < text.Length && !(text[end] == '\'' && (end + 1 >= text.Length || text[end + 1] != '\'')))
                        end += text[end] == '\'' ? 2 : 1;
                    result.Append(text, i, Math.Min(end + 1, text.Length) - i);
                    i = end;
                }
                else if (c == '+' && (NextNonSpace(text, i + 1) == '\'' || result.ToString().TrimEnd().EndsWith("'")))
                {
                    result.Append("||");
                }
                else if (c == '@' && i + 1 < text.Length && (char.IsLetterOrDigit(text[i + 1]) || text[i + 1] == '_'))
                {
                    int end = i + 1;
                    while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) end++;
                    string name = text.Substring(i, end - i).ToLowerInvariant();
                    if (!parameters.Contains(name)) parameters.Add(name);
                    result.Append(name);
                    i = end - 1;
                }
                else
                {
                    result.Append(c);
                }
            }
            text = result.ToString();

            Match top = Top.Match(text);
            if (top.Success)
            {
                text = text.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';');
                text += " LIMIT " + (top.Groups[1].Success ? top.Groups[1].Value : top.Groups[2].Value);
            }
            text = DateAddUnit.Replace(text, "DATEADD('$1',");
            text = DeleteWithoutFrom.Replace(text, "DELETE FROM ");
            if (Ddl.IsMatch(text))
            {
                text = Identity.Replace(text, "INTEGER");
                // NOCASE folds only ASCII letters, so comparisons on these columns still tell
                // upper from lower case for other letters, unlike SQL Server Compact's default
                // case-insensitive collation.
                text = TextType.Replace(text, "$1 COLLATE NOCASE");
            }
            return text;
        }

        private static char NextNonSpace(string text, int from)
        {
            while (from < text.Length && char.IsWhiteSpace(text[from])) from++;
            return from < text.Length ? text[from] : '\0';
        }
    }
}
