// Stand-in for System.Data.SqlClient: hands the program's T-SQL, turned into MariaDB's, to MySqlConnector.
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal MySqlConnection Connection = new MySqlConnection();
        public string ConnectionString { get => Connection.ConnectionString; set => Connection.ConnectionString = value; }
        public void Open() => Connection.Open();
        public void Close() => Connection.Close();
    }

    public class SqlCommand
    {
        readonly MySqlCommand command = new MySqlCommand();
        public SqlConnection Connection { get; set; }
        public string CommandText { get; set; }
        /// <summary>
        /// Stored but never read, so a StoredProcedure command goes out as plain text, where
        /// SqlClient would call the procedure by name.
        /// </summary>
        public CommandType CommandType { get; set; }
        public int CommandTimeout { get => command.CommandTimeout; set => command.CommandTimeout = value; }
        public MySqlParameterCollection Parameters => command.Parameters;

        internal MySqlCommand ToMariaDb()
        {
            command.Connection = Connection.Connection;
            command.CommandText = TSql.ToMariaDb(CommandText);
            return command;
        }

        public int ExecuteNonQuery() => ToMariaDb().ExecuteNonQuery();
    }

    public class SqlDataAdapter
    {
        public SqlCommand SelectCommand { get; set; }
        public int Fill(DataSet dataSet) => new MySqlDataAdapter(SelectCommand.ToMariaDb()).Fill(dataSet);
    }

    internal static class TSql
    {
        // EXEC name args -> CALL name(args); db..table -> db.table; [name] -> `name`
        internal static string ToMariaDb(string sql)
        {
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "`$1`");
            sql = Regex.Replace(sql, @"(\w)\.\.(\w)", "$1.$2");
            return Regex.Replace(sql, @"^\s*exec\s+(\S+)\s*(.*?)\s*$", "CALL $1($2)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
