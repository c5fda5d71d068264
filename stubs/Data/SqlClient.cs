// Stand-in for System.Data.SqlClient (SQL Server): database NAME is the SQLite file NAME.mdf in the
// program's folder, made from NAME.sql when missing; the server is never contacted. T-SQL is rewritten
// for SQLite.
using System.Data.Common;
using System.Data.SqliteBridge;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.SqlClient
{
    /// <summary>"Server=...;Database=NAME;..." opens NAME.mdf beside the program (made from NAME.sql).</summary>
    public sealed class SqlConnection : SqliteBridgeConnection
    {
        public SqlConnection(string connectionString) : base(connectionString) { }

        protected override string FilePath(out string script, out Func<Exception> missing)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            object name;
            if (!builder.TryGetValue("Database", out name) && !builder.TryGetValue("Initial Catalog", out name))
                name = "master";
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            script = Path.Combine(folder, name + ".sql");
            missing = () => new InvalidOperationException($"Cannot open database \"{name}\" requested by the login. The login failed.");
            return Path.Combine(folder, name + ".mdf");
        }

        protected override DbCommand CreateDbCommand() => new SqlCommand("", this);
    }

    public sealed class SqlCommand : SqliteBridgeCommand
    {
        private static readonly Regex Unicode = new Regex(@"\bN(?=\u0001)");
        private static readonly Regex OffsetFetch = new Regex(@"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY", RegexOptions.IgnoreCase);

        public SqlCommand(string cmdText, SqlConnection connection) : base(cmdText, connection) { }

        public SqlCommand Clone() => CloneInto(new SqlCommand(CommandText, (SqlConnection)Connection));

        /// <summary>N'..' becomes '..'; OFFSET x ROWS FETCH NEXT y ROWS ONLY becomes LIMIT y OFFSET x.</summary>
        internal override string Translate(string sql, out bool positional)
        {
            positional = false;
            return Bridge.Translate(sql, s => OffsetFetch.Replace(Unicode.Replace(s, ""), "LIMIT $2 OFFSET $1"));
        }
    }

    public sealed class SqlDataAdapter : SqliteBridgeDataAdapter<SqlCommand>
    {
        public SqlDataAdapter(SqlCommand selectCommand) : base(selectCommand) { }

        public SqlDataAdapter(string selectCommandText, SqlConnection selectConnection)
            : this(new SqlCommand(selectCommandText, selectConnection)) { }
    }

    public sealed class SqlCommandBuilder : SqliteBridgeCommandBuilder<SqlCommand>
    {
        public SqlCommandBuilder(SqlDataAdapter adapter) : base(adapter) { }
    }
}
