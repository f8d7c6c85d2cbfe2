// Stand-in for Devart's dotConnect for MySQL (Devart.Data.MySql), which no registry serves.
// Only the members that Service1 calls; the real work is handed on to the NuGet package MySqlConnector.
using System.Data;
using System.Text.RegularExpressions;

namespace Devart.Data.MySql
{
    public class MySqlConnection
    {
        internal readonly MySqlConnector.MySqlConnection Inner;

        public MySqlConnection(string connectionString)
        {
            Inner = new MySqlConnector.MySqlConnection(connectionString);
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }

        public MySqlCommand CreateCommand() { return new MySqlCommand("", this); }
    }

    public class MySqlCommand
    {
        internal readonly MySqlConnector.MySqlCommand Inner;

        public MySqlCommand(string commandText, MySqlConnection connection)
        {
            Inner = new MySqlConnector.MySqlCommand(null, connection.Inner);
            CommandText = commandText;
        }

        public string CommandText { get; set; }

        /// <summary>
        /// Unlike Devart, whose Parameters is its own MySqlParameterCollection, this gives
        /// MySqlConnector's collection, and ":name" markers are rewritten only in Ready.
        /// </summary>
        public MySqlConnector.MySqlParameterCollection Parameters { get { return Inner.Parameters; } }

        public int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }

        // Devart marks parameters ":name", MySqlConnector reads "@name"
        internal MySqlConnector.MySqlCommand Ready()
        {
            string text = CommandText;
            foreach (MySqlConnector.MySqlParameter p in Inner.Parameters)
                text = Regex.Replace(text, ":(" + Regex.Escape(p.ParameterName) + @")\b", "@$1");
            Inner.CommandText = text;
            return Inner;
        }
    }

    public class MySqlDataAdapter
    {
        internal readonly MySqlConnector.MySqlDataAdapter Inner;

        public MySqlDataAdapter(MySqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
            Inner = new MySqlConnector.MySqlDataAdapter(selectCommand.Inner);
        }

        public MySqlDataAdapter(string selectCommandText, MySqlConnection connection)
            : this(new MySqlCommand(selectCommandText, connection)) { }

        public MySqlDataAdapter(string selectCommandText, string connectionString)
            : this(selectCommandText, new MySqlConnection(connectionString)) { }

        public MySqlCommand SelectCommand { get; private set; }

        public int Fill(DataSet dataSet) { SelectCommand.Ready(); return Inner.Fill(dataSet); }

        public int Update(DataSet dataSet) { SelectCommand.Ready(); return Inner.Update(dataSet); }

        public int Update(DataTable dataTable) { SelectCommand.Ready(); return Inner.Update(dataTable); }
    }

    public class MySqlCommandBuilder
    {
        // the builder hooks itself into the adapter, whose Update then writes inserts and updates
        public MySqlCommandBuilder(MySqlDataAdapter adapter)
        {
            new MySqlConnector.MySqlCommandBuilder(adapter.Inner);
        }
    }
}
