// Stand-in for the Jet OLE DB provider's dBASE III driver, behind the OleDb stand-in in OleDb.cs: runs the SQL
// that the Migration tool (part 001) sends on the .DBF files of a folder, through the FastDBF stand-in.
//   select * from T
//   insert into T ([a], [b]) values (?, ?)
//   update T set [a] = ?, ... where ...
//   delete from T where ...
// A where clause joins "column = value" and "column like pattern" with "and"; values are '?' parameters or
// 'quoted' text; text compares without regard to case, and like takes % and _ as wild cards. Table files are
// found without regard to case; records marked deleted are skipped, and delete marks them. Text is read and
// written in the OEM code page of the current culture, as the driver did.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using SocialExplorer.IO.FastDBF;

namespace System.Data.OleDb
{
    /// <summary>
    /// Splits each statement into tokens with one regular expression and walks them with Parser,
    /// which throws NotSupportedException on an unexpected or leftover token. Select maps N and F
    /// fields to double, L to bool, D to DateTime and others to string, with blank or unparsable
    /// values as DBNull. Insert appends one record and returns 1, while update and delete rewrite
    /// each matching live record in place and return the count. Set and insert values take the
    /// field's decimal count, so a double parameter 3.5 in a two-decimal field is stored as 3.50,
    /// but where values do not.
    /// </summary>
    internal static class JetDbf
    {
        private static readonly Regex Tokens = new Regex(@"\s*(\[[^\]]*\]|'(?:[^']|'')*'|\?|[=(),*]|[^\s=(),*\[\]'?]+)", RegexOptions.Compiled);

        private class Condition
        {
            public int Column;
            public bool Like;
            public string Value;
        }

        /// <summary>The folder of a Data Source, with '\' read as the separator.</summary>
        internal static string Folder(string dataSource)
        {
            return dataSource.Replace('\\', Path.DirectorySeparatorChar);
        }

        internal static string TableOf(string selectText)
        {
            Parser parser = new Parser(selectText, null);
            parser.Expect("select", "*", "from");
            return parser.Name();
        }

        internal static DataTable Select(string folder, string sql)
        {
            Parser parser = new Parser(sql, null);
            parser.Expect("select", "*", "from");
            string tableName = parser.Name();
            parser.End();
            DbfFile file = Open(folder, tableName);
            try
            {
                DbfHeader header = file.Header;
                DataTable table = new DataTable();
                for (int i = 0; i < header.ColumnCount; i++)
                {
                    table.Columns.Add(header[i].Name, TypeOf(header[i].ColumnType));
                }
                DbfRecord record = new DbfRecord(header);
                while (file.ReadNext(record))
                {
                    if (!record.IsDeleted)
                    {
                        DataRow row = table.NewRow();
                        for (int i = 0; i < header.ColumnCount; i++)
                        {
                            row[i] = ValueOf(header[i], record[i]);
                        }
                        table.Rows.Add(row);
                    }
                }
                table.AcceptChanges();
                return table;
            }
            finally
            {
                file.Close();
            }
        }

        internal static int Execute(string folder, string sql, List<object> parameters)
        {
            Parser parser = new Parser(sql, parameters);
            string verb = parser.Word();
            if (verb == "insert")
            {
                parser.Expect("into");
                DbfFile file = Open(folder, parser.Name());
                try
                {
                    List<int> columns = new List<int>();
                    parser.Expect("(");
                    do
                    {
                        columns.Add(Column(file.Header, parser.Name()));
                    } while (parser.Next(","));
                    parser.Expect(")", "values", "(");
                    DbfRecord record = new DbfRecord(file.Header);
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (i > 0)
                        {
                            parser.Expect(",");
                        }
                        record[columns[i]] = parser.Value(file.Header[columns[i]]);
                    }
                    parser.Expect(")");
                    parser.End();
                    file.Write(record);
                    return 1;
                }
                finally
                {
                    file.Close();
                }
            }
            bool update = verb == "update";
            if (!update && verb != "delete")
            {
                throw new NotSupportedException("The dBASE stand-in does not run: " + sql);
            }
            if (!update)
            {
                parser.Expect("from");
            }
            DbfFile table = Open(folder, parser.Name());
            try
            {
                DbfHeader header = table.Header;
                List<KeyValuePair<int, string>> changes = new List<KeyValuePair<int, string>>();
                if (update)
                {
                    parser.Expect("set");
                    do
                    {
                        int column = Column(header, parser.Name());
                        parser.Expect("=");
                        changes.Add(new KeyValuePair<int, string>(column, parser.Value(header[column])));
                    } while (parser.Next(","));
                }
                List<Condition> conditions = new List<Condition>();
                if (parser.Next("where"))
                {
                    do
                    {
                        Condition condition = new Condition { Column = Column(header, parser.Name()) };
                        condition.Like = parser.Next("like");
                        if (!condition.Like)
                        {
                            parser.Expect("=");
                        }
                        condition.Value = parser.Value(null);
                        conditions.Add(condition);
                    } while (parser.Next("and"));
                }
                parser.End();

                int count = 0;
                DbfRecord record = new DbfRecord(header);
                while (table.ReadNext(record))
                {
                    if (record.IsDeleted || !conditions.TrueForAll(c => Matches(record[c.Column], c)))
                    {
                        continue;
                    }
                    foreach (KeyValuePair<int, string> change in changes)
                    {
                        record[change.Key] = change.Value;
                    }
                    record.IsDeleted = !update;
                    table.Write(record);
                    count++;
                }
                return count;
            }
            finally
            {
                table.Close();
            }
        }

        private static bool Matches(string text, Condition condition)
        {
            if (!condition.Like)
            {
                return string.Equals(text, condition.Value, StringComparison.CurrentCultureIgnoreCase);
            }
            string pattern = Regex.Escape(condition.Value).Replace("%", ".*").Replace("_", ".");
            return Regex.IsMatch(text, "^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Opens T.DBF in the folder, whatever the case of its name.</summary>
        private static DbfFile Open(string folder, string tableName)
        {
            string wanted = tableName + ".DBF";
            foreach (string path in Directory.GetFiles(folder))
            {
                if (string.Equals(Path.GetFileName(path), wanted, StringComparison.OrdinalIgnoreCase))
                {
                    DbfFile file = new DbfFile(Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
                    file.Open(path, FileMode.Open);
                    return file;
                }
            }
            throw new InvalidOperationException("The table '" + tableName + "' is not in the folder '" + folder + "'.");
        }

        private static int Column(DbfHeader header, string name)
        {
            int index = header.FindColumn(name);
            if (index < 0)
            {
                throw new InvalidOperationException("The table has no field '" + name + "'.");
            }
            return index;
        }

        private static Type TypeOf(DbfColumn.DbfColumnType type)
        {
            switch (type)
            {
                case DbfColumn.DbfColumnType.Number:
                case DbfColumn.DbfColumnType.Float:
                    return typeof(double);
                case DbfColumn.DbfColumnType.Boolean:
                    return typeof(bool);
                case DbfColumn.DbfColumnType.Date:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>The field text as the driver hands it on; a blank number, date or logical is null.</summary>
        private static object ValueOf(DbfColumn column, string text)
        {
            double number;
            DateTime date;
            switch (column.ColumnType)
            {
                case DbfColumn.DbfColumnType.Character:
                    return text;
                case DbfColumn.DbfColumnType.Boolean:
                    return text.Length == 0 || "?".Contains(text) ? (object)DBNull.Value : "TtYy".Contains(text);
                case DbfColumn.DbfColumnType.Date:
                    return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? (object)date : DBNull.Value;
                default:
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : DBNull.Value;
            }
        }

        /// <summary>A value as it is stored in the field; null and DBNull leave it blank.</summary>
        private static string TextOf(DbfColumn column, object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            if (value is bool)
            {
                return (bool)value ? "T" : "F";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            if (value is double && column != null)
            {
                return ((double)value).ToString("F" + column.DecimalCount, CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads the statement token by token; '?' markers take the parameters in order.</summary>
        private class Parser
        {
            private readonly List<string> _tokens = new List<string>();
            private readonly List<object> _parameters;
            private readonly string _sql;
            private int _next;
            private int _nextParameter;

            public Parser(string sql, List<object> parameters)
            {
                _sql = sql;
                _parameters = parameters;
                foreach (Match match in Tokens.Matches(sql))
                {
                    _tokens.Add(match.Groups[1].Value);
                }
            }

            public string Word()
            {
                if (_next >= _tokens.Count)
                {
                    throw Error();
                }
                return _tokens[_next++].ToLowerInvariant();
            }

            public bool Next(string word)
            {
                if (_next < _tokens.Count && string.Equals(_tokens[_next], word, StringComparison.OrdinalIgnoreCase))
                {
                    _next++;
                    return true;
                }
                return false;
            }

            public void Expect(params string[] words)
            {
                foreach (string word in words)
                {
                    if (!Next(word))
                    {
                        throw Error();
                    }
                }
            }

            public string Name()
            {
                string token = Word();
                return token.StartsWith("[") ? _tokens[_next - 1].Substring(1, token.Length - 2) : _tokens[_next - 1];
            }

            public string Value(DbfColumn column)
            {
                string token = _next < _tokens.Count ? _tokens[_next++] : "";
                if (token == "?" && _parameters != null && _nextParameter < _parameters.Count)
                {
                    return TextOf(column, _parameters[_nextParameter++]);
                }
                if (token.Length >= 2 && token[0] == '\'')
                {
                    return token.Substring(1, token.Length - 2).Replace("''", "'");
                }
                throw Error();
            }

            public void End()
            {
                if (_next != _tokens.Count)
                {
                    throw Error();
                }
            }

            private Exception Error()
            {
                return new NotSupportedException("The dBASE stand-in cannot read the statement: " + _sql);
            }
        }
    }
}
