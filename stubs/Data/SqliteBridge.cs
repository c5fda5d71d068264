// Stand-in plumbing shared by the System.Data.OleDb (Access/Jet) and System.Data.SqlClient (SQL Server)
// stand-ins: both keep their data in SQLite files through Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqliteBridge
{
    /// <summary>
    /// Opening database files (made from their .sql script when missing) and the SQL rewriting both
    /// dialects share.
    /// </summary>
    internal static class Bridge
    {
        static Bridge()
        {
            SqliteFunction.RegisterFunction(typeof(CaseInsensitiveLike));
            SqliteFunction.RegisterFunction(typeof(CaseInsensitiveLikeEscape));
        }

        private static readonly object createLock = new object();
        private static readonly Regex QuotedText = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]");
        private static readonly Regex Identity = new Regex(@"@@IDENTITY|SCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"\GSELECT(\s+DISTINCT)?\s+TOP\s+(\d+)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Opens the SQLite file at path. A missing file is first built from script; with neither
        /// the missing() exception is thrown.
        /// </summary>
        internal static SqliteConnection Open(string path, string script, Func<Exception> missing)
        {
            lock (createLock)
            {
                if (!File.Exists(path))
                {
                    if (!File.Exists(script))
                        throw missing();
                    try
                    {
                        using (var conn = Connect(path))
                        using (var tx = conn.BeginTransaction())
                        using (var cmd = new SqliteCommand(File.ReadAllText(script), conn, tx))
                        {
                            cmd.ExecuteNonQuery();
                            tx.Commit();
                        }
                    }
                    catch
                    {
                        File.Delete(path);
                        throw;
                    }
                }
            }
            return Connect(path);
        }

        private static SqliteConnection Connect(string path)
        {
            var conn = new SqliteConnection("Data Source=" + path + ";Version=3;");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Rewrites a statement for SQLite. String literals and [names] are set aside first, so only
        /// the SQL around them is touched; dialect does the provider's own rewriting.
        /// </summary>
        internal static string Translate(string sql, Func<string, string> dialect)
        {
            var saved = new List<string>();
            string text = QuotedText.Replace(sql, m =>
            {
                saved.Add(m.Value);
                return "\u0001" + (saved.Count - 1) + "\u0002";
            });
            text = TopToLimit(Identity.Replace(dialect(text), "last_insert_rowid()"));
            return Regex.Replace(text, "\u0001(\\d+)\u0002", m => saved[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// "SELECT TOP n ..." becomes "SELECT ... LIMIT n", the LIMIT placed where that SELECT ends:
        /// at the parenthesis closing its derived table, or at the end of the statement.
        /// </summary>
        private static string TopToLimit(string sql)
        {
            var sb = new StringBuilder();
            var limits = new List<string> { null }; // one pending LIMIT per open parenthesis
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                Match m;
                if ((c == 'S' || c == 's') && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_')
                    && (m = Top.Match(sql, i)).Success)
                {
                    sb.Append("SELECT").Append(m.Groups[1].Value);
                    limits[limits.Count - 1] = m.Groups[2].Value;
                    i += m.Length - 1;
                    continue;
                }
                if (c == ')' || c == ';')
                {
                    EndSelect(sb, limits);
                    if (c == ')' && limits.Count > 1)
                        limits.RemoveAt(limits.Count - 1);
                }
                else if (c == '(')
                    limits.Add(null);
                sb.Append(c);
            }
            EndSelect(sb, limits);
            return sb.ToString();
        }

        private static void EndSelect(StringBuilder sb, List<string> limits)
        {
            if (limits[limits.Count - 1] == null) return;
            sb.Append(" LIMIT ").Append(limits[limits.Count - 1]);
            limits[limits.Count - 1] = null;
        }

        /// <summary>Dates are stored as ISO text, so that string comparison orders them.</summary>
        internal static object ToStored(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime d) return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return value;
        }
    }

    /// <summary>
    /// LIKE that ignores case for every alphabet (SQLite's own only folds ASCII), as Jet and SQL
    /// Server do with Greek text. SQLite calls like(pattern, text[, escape]).
    /// </summary>
    [SqliteFunction(Name = "like", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class CaseInsensitiveLike : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull) return null;
            string pattern = args[0].ToString();
            string escape = args.Length > 2 ? args[2]?.ToString() : null;
            var rx = new StringBuilder("^");
            // Only a bracket holding one character, as in [x], is read as a bracket expression;
            // [a-c] or [abc] match their characters literally, unlike SQL Server, where [a-c]
            // matches any one character from a to c and [abc] any one of a, b or c.
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (!string.IsNullOrEmpty(escape) && c == escape[0] && i + 1 < pattern.Length)
                    rx.Append(Regex.Escape(pattern[++i].ToString()));
                else if (c == '[' && i + 2 < pattern.Length && pattern[i + 2] == ']')
                {
                    // [x] stands for the character x itself, as in Jet and SQL Server
                    rx.Append(Regex.Escape(pattern[i + 1].ToString()));
                    i += 2;
                }
                else
                    rx.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            rx.Append('$');
            return Regex.IsMatch(args[1].ToString(), rx.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline) ? 1 : 0;
        }
    }

    [SqliteFunction(Name = "like", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class CaseInsensitiveLikeEscape : CaseInsensitiveLike { }

    /// <summary>A connection to one SQLite file; the dialect says which file and how a missing one fails.</summary>
    public abstract class SqliteBridgeConnection : DbConnection
    {
        internal SqliteConnection Inner;

        protected SqliteBridgeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        /// <summary>The database file, its .sql script, and the error raised when both are missing.</summary>
        protected abstract string FilePath(out string script, out Func<Exception> missing);

        public override void Open()
        {
            if (State == ConnectionState.Open) throw new InvalidOperationException("The connection is already open.");
            Close();
            string path = FilePath(out string script, out Func<Exception> missing);
            Inner = Bridge.Open(path, script, missing);
        }

        public override void Close()
        {
            Inner?.Dispose();
            Inner = null;
        }

        public override ConnectionState State => Inner?.State ?? ConnectionState.Closed;
        public override string Database => Path.GetFileNameWithoutExtension(FilePath(out _, out _));
        public override string DataSource => FilePath(out _, out _);
        /// <summary>
        /// Gives the version of the SQLite engine, not a SQL Server or Jet version string, and null
        /// while closed, where SqlConnection.ServerVersion throws InvalidOperationException.
        /// </summary>
        public override string ServerVersion => Inner?.ServerVersion;
        /// <summary>
        /// ChangeDatabase always throws NotSupportedException in this stub, whereas
        /// SqlConnection.ChangeDatabase switches an open connection to another database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        /// <summary>
        /// Transactions cannot be started here: BeginTransaction always throws
        /// NotSupportedException, while SqlConnection and OleDbConnection return a transaction on
        /// an open connection.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A command that is translated and run on the connection's SQLite connection each time it
    /// executes.
    /// </summary>
    public abstract class SqliteBridgeCommand : DbCommand
    {
        private readonly SqliteBridgeParameterCollection parameters = new SqliteBridgeParameterCollection();

        protected SqliteBridgeCommand(string commandText, DbConnection connection)
        {
            CommandText = commandText ?? "";
            DbConnection = connection;
        }

        public new SqliteBridgeParameterCollection Parameters => parameters;

        /// <summary>SQLite text for sql; positional when the parameters bind by order as @p1, @p2, ...</summary>
        internal abstract string Translate(string sql, out bool positional);

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        /// <summary>
        /// Cancel and Prepare do nothing in this stub; SqlCommand.Cancel tries to stop a running
        /// command, and Prepare makes a prepared statement on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new SqliteBridgeParameter();

        /// <summary>Copies text, connection, settings and parameters into clone.</summary>
        protected T CloneInto<T>(T clone) where T : SqliteBridgeCommand
        {
            clone.CommandTimeout = CommandTimeout;
            clone.CommandType = CommandType;
            clone.UpdatedRowSource = UpdatedRowSource;
            foreach (SqliteBridgeParameter p in parameters)
                clone.parameters.Add(p.Clone());
            return clone;
        }

        private SqliteCommand Build()
        {
            var inner = (DbConnection as SqliteBridgeConnection)?.Inner;
            if (inner == null)
                throw new InvalidOperationException("The command needs an open connection.");
            // CommandText is always run as SQL text, whatever CommandType says, and CommandTimeout
            // never reaches SQLite; SqlCommand calls a stored procedure for
            // CommandType.StoredProcedure and stops a command that runs past its timeout.
            var cmd = new SqliteCommand(Translate(CommandText, out bool positional), inner);
            for (int i = 0; i < parameters.Count; i++)
            {
                string name = positional ? "@p" + (i + 1) : parameters[i].ParameterName;
                if (!name.StartsWith("@") && !name.StartsWith(":") && !name.StartsWith("$"))
                    name = "@" + name;
                cmd.Parameters.Add(new SqliteParameter(name, Bridge.ToStored(parameters[i].Value)));
            }
            return cmd;
        }

        public override int ExecuteNonQuery()
        {
            using (var cmd = Build())
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Integers that fit come back as Int32, as the real engines' int columns do.</summary>
        public override object ExecuteScalar()
        {
            using (var cmd = Build())
            {
                object result = cmd.ExecuteScalar();
                if (result is long l && l >= int.MinValue && l <= int.MaxValue)
                    return (int)l;
                return result;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new SqliteBridgeReader(Build().ExecuteReader(behavior));
    }

    /// <summary>
    /// SQLite's reader with integers as Int32, the type of the real engines' int columns (values
    /// too large for Int32 stay Int64).
    /// </summary>
    internal sealed class SqliteBridgeReader : DbDataReader
    {
        private readonly DbDataReader inner;

        internal SqliteBridgeReader(DbDataReader inner)
        {
            this.inner = inner;
        }

        private static object Narrow(object value) => value is long l && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : value;

        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal) == typeof(long) ? typeof(int) : inner.GetFieldType(ordinal);
        public override object GetValue(int ordinal) => Narrow(inner.GetValue(ordinal));
        public override int GetValues(object[] values)
        {
            int n = inner.GetValues(values);
            for (int i = 0; i < n; i++)
                values[i] = Narrow(values[i]);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override int VisibleFieldCount => inner.VisibleFieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long offset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, offset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long offset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, offset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override void Close() => inner.Close();
    }

    public class SqliteBridgeParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.Object;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.Object;
        internal SqliteBridgeParameter Clone() => (SqliteBridgeParameter)MemberwiseClone();
    }

    public class SqliteBridgeParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> items = new List<DbParameter>();

        public SqliteBridgeParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqliteBridgeParameter { ParameterName = parameterName, Value = value };
            items.Add(p);
            return p;
        }

        public override int Count => items.Count;
        public override object SyncRoot => items;
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => items.Clear();
        public override bool Contains(object value) => items.Contains(value as DbParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => items.GetEnumerator();
        public override int IndexOf(object value) => items.IndexOf(value as DbParameter);
        public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => items.Remove(value as DbParameter);
        public override void RemoveAt(int index) => items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => items[index];
        protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = value;
    }

    /// <summary>The adapter's RowUpdating is kept internal: only the command builder listens to it.</summary>
    public abstract class SqliteBridgeDataAdapter : DbDataAdapter
    {
        internal event Action<RowUpdatingEventArgs> Updating;

        public event EventHandler<RowUpdatedEventArgs> RowUpdated;

        protected override void OnRowUpdating(RowUpdatingEventArgs value) => Updating?.Invoke(value);

        protected override void OnRowUpdated(RowUpdatedEventArgs value) => RowUpdated?.Invoke(this, value);
    }

    /// <summary>An adapter whose commands are the provider's command type.</summary>
    public abstract class SqliteBridgeDataAdapter<TCommand> : SqliteBridgeDataAdapter where TCommand : SqliteBridgeCommand
    {
        protected SqliteBridgeDataAdapter(TCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public new TCommand SelectCommand { get => (TCommand)base.SelectCommand; set => base.SelectCommand = value; }
        public new TCommand InsertCommand { get => (TCommand)base.InsertCommand; set => base.InsertCommand = value; }
    }

    /// <summary>
    /// Builds INSERT, UPDATE and DELETE from the SELECT's column metadata (base table, key, base
    /// column names) as SQLite reports it through derived tables.
    /// </summary>
    public abstract class SqliteBridgeCommandBuilder<TCommand> : DbCommandBuilder where TCommand : SqliteBridgeCommand
    {
        protected SqliteBridgeCommandBuilder(SqliteBridgeDataAdapter<TCommand> adapter)
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            DataAdapter = adapter;
        }

        public new TCommand GetInsertCommand() => (TCommand)base.GetInsertCommand();

        /// <summary>
        /// Does nothing here, so the generated parameters get no provider type, size or precision
        /// from the schema, which SqlCommandBuilder and OleDbCommandBuilder do set.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "@p" + parameterOrdinal;

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var bridge = (SqliteBridgeDataAdapter)adapter;
            if (adapter == DataAdapter)
                bridge.Updating -= RowUpdatingHandler;
            else
                bridge.Updating += RowUpdatingHandler;
        }
    }
}
