// Stand-in for ADODB with the SQLOLEDB provider: hands the program's T-SQL, turned into MariaDB's, to MySqlConnector.
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace ADODB
{
    public class Connection
    {
        readonly MySqlConnection connection = new MySqlConnection();
        public string ConnectionString { get; set; }
        public int CommandTimeout { get; set; }
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Ignores all four arguments and opens with the ConnectionString property minus its
        /// Provider part, where ADO would use a connection string, user and password passed here.
        /// </summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            connection.ConnectionString = Regex.Replace(this.ConnectionString, @"PROVIDER=[^;]*;", "", RegexOptions.IgnoreCase);
            connection.Open();
        }

        // Reads every result set of the command
        public Recordset Execute(string CommandText, out object RecordsAffected)
        {
            var results = new DataSet();
            var command = new MySqlCommand(TSql.ToMariaDb(CommandText), connection) { CommandTimeout = CommandTimeout };
            RecordsAffected = new MySqlDataAdapter(command).Fill(results);
            return new RecordsetClass { Results = results };
        }

        public void Close() => connection.Close();
    }

    public class ConnectionClass : Connection { }

    public class Recordset
    {
        internal DataSet Results;
        internal int Index;
        internal DataTable Table => Results.Tables[Index];

        // The next result set, or null after the last
        public Recordset NextRecordset(out object RecordsAffected)
        {
            RecordsAffected = 0;
            return Index + 1 < Results.Tables.Count ? new RecordsetClass { Results = Results, Index = Index + 1 } : null;
        }
    }

    public class RecordsetClass : Recordset { }
}
