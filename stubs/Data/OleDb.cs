// Stand-in for System.Data.OleDb with the Microsoft Jet (MS Access) engine: the .mdb file is an SQLite
// file, made from the .sql script beside it when missing, and Jet SQL is rewritten for SQLite.
using System.Data.Common;
using System.Data.SqliteBridge;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=PATH.mdb;" opens PATH.mdb (made from PATH.sql).</summary>
    public sealed class OleDbConnection : SqliteBridgeConnection
    {
        public OleDbConnection(string connectionString) : base(connectionString) { }

        protected override string FilePath(out string script, out Func<Exception> missing)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string path = builder.TryGetValue("Data Source", out object source) ? source.ToString() : "";
            script = Path.ChangeExtension(path, ".sql");
            missing = () => new InvalidOperationException($"Could not find file '{path}'.");
            return path;
        }

        protected override DbCommand CreateDbCommand() => new OleDbCommand("", this);
    }

    public sealed class OleDbCommand : SqliteBridgeCommand
    {
        private static readonly Regex JetDate = new Regex(@"#(\d{1,2})/(\d{1,2})/(\d{4})#");

        public OleDbCommand(string cmdText, OleDbConnection connection) : base(cmdText, connection) { }

        /// <summary>#m/d/yyyy# dates become the stored text form; each ? becomes @p1, @p2, ... bound by position.</summary>
        internal override string Translate(string sql, out bool positional)
        {
            int count = 0;
            string text = Bridge.Translate(sql, s =>
            {
                s = JetDate.Replace(s, m =>
                {
                    // Month first, as Jet reads it, unless the first number can only be a day.
                    int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value);
                    return a > 12 ? $"'{m.Groups[3].Value}-{b:00}-{a:00} 00:00:00'" : $"'{m.Groups[3].Value}-{a:00}-{b:00} 00:00:00'";
                });
                return Regex.Replace(s, @"\?", m => "@p" + ++count);
            });
            positional = count > 0;
            return text;
        }
    }

    public sealed class OleDbDataAdapter : SqliteBridgeDataAdapter<OleDbCommand>
    {
        public OleDbDataAdapter(OleDbCommand selectCommand) : base(selectCommand) { }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
            : this(new OleDbCommand(selectCommandText, selectConnection)) { }
    }

    /// <summary>Jet's builder writes positional ? markers.</summary>
    public sealed class OleDbCommandBuilder : SqliteBridgeCommandBuilder<OleDbCommand>
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) : base(adapter) { }

        protected override string GetParameterPlaceholder(int parameterOrdinal) => "?";
    }
}
