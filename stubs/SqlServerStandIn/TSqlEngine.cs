// Part of the SQL Server stand-in: turns the T-SQL that this program sends into SQLite statements and runs them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class TSqlEngine
    {
        private static readonly Regex TokenPattern = new Regex(
            @"\s+|--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[[^\]]*\]|""[^""]*""|[@#]?[A-Za-z_][\w.@$#]*|\d+(?:\.\d+)?|<>|<=|>=|!=|.",
            RegexOptions.Singleline);
        private static readonly Regex DatePattern = new Regex(
            @"^\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}((\s+|T)\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?(\s*[AaPp][Mm])?)?$");
        private static readonly string[] StatementStarts = { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BACKUP" };

        private readonly string connectionString;
        private readonly Dictionary<string, KeyValuePair<string[], List<string>>> functions =
            new Dictionary<string, KeyValuePair<string[], List<string>>>(StringComparer.OrdinalIgnoreCase);

        public TSqlEngine(string schemaScript, string databaseFile)
        {
            bool fresh = !File.Exists(databaseFile) || new FileInfo(databaseFile).Length == 0;
            connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile, Pooling = false }.ToString();
            using (TSqlSession session = OpenSession())
            {
                foreach (string batch in Regex.Split(schemaScript, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    List<string> tokens = Tokenize(batch);
                    Match function = Regex.Match(batch, @"CREATE\s+FUNCTION\s+([\w.]+)\s*\((.*?)\)\s*RETURNS\s+TABLE\s+AS\s+RETURN\s+(.*)",
                        RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (tokens.Count == 0 || Is(tokens[0], "USE") || (Is(tokens[0], "CREATE") && tokens.Count > 1 && Is(tokens[1], "DATABASE")))
                    {
                        continue;
                    }
                    if (function.Success)
                    {
                        string[] parameters = Regex.Matches(function.Groups[2].Value, @"@\w+").Cast<Match>().Select(m => m.Value).ToArray();
                        functions[function.Groups[1].Value] = new KeyValuePair<string[], List<string>>(parameters, Rewrite(Tokenize(function.Groups[3].Value)));
                    }
                    else if (fresh)
                    {
                        string ddl = Regex.Replace(string.Join(" ", tokens), @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY",
                            "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                        ddl = Regex.Replace(ddl, @"([\w\[\]]+)\s+datetime\b", "$1 datetime CHECK ($1 IS NULL OR datetime($1) IS NOT NULL)", RegexOptions.IgnoreCase);
                        session.NonQuery(Regex.Replace(ddl, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase));
                    }
                }
            }
        }

        public TSqlSession OpenSession()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            connection.CreateFunction("len", (string s) => s == null ? (int?)null : s.TrimEnd(' ').Length, true);
            connection.CreateFunction("charindex", (string find, string s) => find == null || s == null ? (int?)null : s.IndexOf(find, StringComparison.Ordinal) + 1, true);
            connection.CreateFunction("concat", (object[] args) => string.Concat(args.Select(a => a is DBNull ? "" : Convert.ToString(a, CultureInfo.InvariantCulture))), true);
            connection.CreateFunction("datediff", (string unit, string from, string to) => DateDiff(unit, from, to), true);
            return new TSqlSession(this, connection);
        }

        private static long? DateDiff(string unit, string from, string to)
        {
            DateTime start, end;
            if (!TryParseDate(from, out start) || !TryParseDate(to, out end))
            {
                return null;
            }
            if (!new[] { "dd", "d", "day" }.Contains(unit.ToLowerInvariant()))
            {
                throw new InvalidOperationException("datediff unit '" + unit + "' is not supported.");
            }
            return (end.Date - start.Date).Days;
        }

        public static bool TryParseDate(string text, out DateTime date)
        {
            date = DateTime.MinValue;
            return text != null && DatePattern.IsMatch(text.Trim())
                && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        public static bool Is(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        public static List<string> Tokenize(string sql)
        {
            return TokenPattern.Matches(sql).Cast<Match>().Select(m => m.Value)
                .Where(t => !string.IsNullOrWhiteSpace(t) && !t.StartsWith("--") && !t.StartsWith("/*")).ToList();
        }

        public static string Unquote(string literal)
        {
            return literal.Substring(literal.IndexOf('\'') + 1, literal.Length - literal.IndexOf('\'') - 2).Replace("''", "'");
        }

        public List<string> Rewrite(List<string> tokens, SqliteParameterCollection parameters = null)
        {
            var result = new List<string>();
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i];
                DateTime date;
                KeyValuePair<string[], List<string>> function;
                if (token.StartsWith("'") && TryParseDate(Unquote(token), out date))
                {
                    result.Add("'" + date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'");
                }
                else if (token.StartsWith("N'"))
                {
                    result.Add(token.Substring(1));
                }
                else if (Is(token, "datediff") && i + 2 < tokens.Count && tokens[i + 1] == "(" && char.IsLetter(tokens[i + 2][0]))
                {
                    result.AddRange(new[] { token, "(", "'" + tokens[i + 2] + "'" });
                    i += 2;
                }
                else if (parameters != null && functions.TryGetValue(token, out function) && i + 1 < tokens.Count && tokens[i + 1] == "(")
                {
                    List<string> args = tokens.Skip(i + 2).TakeWhile(t => t != ")").Where(t => t != ",").ToList();
                    for (int p = 0; p < function.Key.Length; p++)
                    {
                        parameters.AddWithValue(function.Key[p], args[p].EndsWith("'") ? (object)Unquote(args[p]) : decimal.Parse(args[p], CultureInfo.InvariantCulture));
                    }
                    result.Add("(");
                    result.AddRange(function.Value);
                    result.Add(")");
                    i += args.Count + Math.Max(args.Count - 1, 0) + 2;
                }
                else
                {
                    result.Add(token);
                }
            }
            return result;
        }

        public static List<string> NextStatement(List<string> tokens, ref int i)
        {
            while (i < tokens.Count && tokens[i] == ";")
            {
                i++;
            }
            if (i == tokens.Count)
            {
                return null;
            }
            var statement = new List<string> { tokens[i++] };
            for (int depth = 0; i < tokens.Count && tokens[i] != ";"; i++)
            {
                string token = tokens[i];
                if (depth == 0 && StatementStarts.Any(s => Is(token, s)) && !Is(statement[0], "BACKUP"))
                {
                    break;
                }
                depth += token == "(" ? 1 : token == ")" ? -1 : 0;
                statement.Add(token);
            }
            return statement;
        }
    }

    public sealed class TSqlSession : IDisposable
    {
        private readonly TSqlEngine engine;
        private readonly SqliteConnection connection;

        public TSqlSession(TSqlEngine engine, SqliteConnection connection)
        {
            this.engine = engine;
            this.connection = connection;
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public void Execute(string sql, TdsWriter reply)
        {
            try
            {
                List<string> tokens = TSqlEngine.Tokenize(sql);
                int i = 0;
                bool answered = false;
                while (i < tokens.Count)
                {
                    answered |= Run(tokens, ref i, reply);
                }
                if (!answered)
                {
                    reply.Done(0, 0, 0);
                }
            }
            catch (Exception ex)
            {
                reply.Error(ex.Message);
            }
        }

        private bool Run(List<string> tokens, ref int i, TdsWriter reply)
        {
            if (TSqlEngine.Is(tokens[i], "IF"))
            {
                bool negate = TSqlEngine.Is(tokens[i + 1], "NOT");
                i += negate ? 2 : 1;
                var condition = new List<string> { "SELECT" };
                condition.AddRange(TSqlEngine.NextStatement(tokens, ref i));
                bool holds = Convert.ToInt64(Scalar(condition)) != 0 != negate;
                bool answered = Branch(tokens, ref i, reply, holds);
                if (i < tokens.Count && TSqlEngine.Is(tokens[i], "ELSE"))
                {
                    i++;
                    answered |= Branch(tokens, ref i, reply, !holds);
                }
                return answered;
            }
            List<string> statement = TSqlEngine.NextStatement(tokens, ref i);
            if (statement == null)
            {
                return false;
            }
            if (TSqlEngine.Is(statement[0], "BACKUP"))
            {
                Backup(statement);
                reply.Done(0, 0, 0);
            }
            else if (TSqlEngine.Is(statement[0], "SELECT"))
            {
                Select(statement, reply);
            }
            else
            {
                reply.Done(0x10, 0xC3, NonQuery(string.Join(" ", engine.Rewrite(statement))));
            }
            return true;
        }

        private bool Branch(List<string> tokens, ref int i, TdsWriter reply, bool taken)
        {
            if (taken)
            {
                return Run(tokens, ref i, reply);
            }
            TSqlEngine.NextStatement(tokens, ref i);
            return false;
        }

        private object Scalar(List<string> tokens)
        {
            using (var command = new SqliteCommand(null, connection))
            {
                command.CommandText = string.Join(" ", engine.Rewrite(tokens, command.Parameters));
                return command.ExecuteScalar();
            }
        }

        public int NonQuery(string sql)
        {
            using (var command = new SqliteCommand(sql, connection))
            {
                return command.ExecuteNonQuery();
            }
        }

        private void Select(List<string> statement, TdsWriter reply)
        {
            int top = TSqlEngine.Is(statement[1], "TOP") ? 1 : TSqlEngine.Is(statement[1], "DISTINCT") && TSqlEngine.Is(statement[2], "TOP") ? 2 : 0;
            if (top > 0)
            {
                statement.Add("LIMIT " + statement[top + 1]);
                statement.RemoveRange(top, 2);
            }
            using (var command = new SqliteCommand(null, connection))
            {
                command.CommandText = string.Join(" ", engine.Rewrite(statement, command.Parameters));
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable schema = reader.GetSchemaTable();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                    var names = new List<string>();
                    var types = new List<TdsType>();
                    for (int c = 0; c < reader.FieldCount; c++)
                    {
                        string declared = schema.Rows[c]["BaseColumnName"] is DBNull ? "" : reader.GetDataTypeName(c).ToLowerInvariant();
                        names.Add(reader.GetName(c));
                        types.Add(declared == "int" || declared == "integer" ? TdsType.Int
                            : declared == "bit" ? TdsType.Bit
                            : declared == "datetime" ? TdsType.DateTime
                            : declared == "" && rows.Any(r => r[c] is long) ? TdsType.BigInt
                            : TdsType.NVarCharMax);
                    }
                    reply.ColumnMetadata(names, types);
                    rows.ForEach(r => reply.Row(r, types));
                    reply.Done(0x10, 0xC1, rows.Count);
                }
            }
        }

        private void Backup(List<string> statement)
        {
            int disk = statement.FindIndex(t => TSqlEngine.Is(t, "DISK"));
            string path = TSqlEngine.Unquote(statement[disk + 2]).Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(path))))
            {
                throw new DirectoryNotFoundException("Cannot open backup device '" + path + "': the folder does not exist.");
            }
            File.Delete(path);
            using (var target = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString()))
            {
                target.Open();
                connection.BackupDatabase(target);
            }
        }
    }
}
