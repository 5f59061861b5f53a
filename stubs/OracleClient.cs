// Replacement for System.Data.OracleClient: no Oracle server can be had here. It hands each
// statement on to PostgreSQL through Npgsql, and does what the Oracle server would do with
// the statements that this program sends.
namespace System.Data.OracleClient
{
    using System.Data.Common;
    using System.Text.RegularExpressions;
    using Npgsql;

    public sealed class OracleConnection
    {
        internal readonly NpgsqlConnection connection;

        // Takes Oracle's form: Data Source=host:port/service;User Id=...;Password=...
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            DataSource = (string)oracle["Data Source"];
            Match source = Regex.Match(DataSource, @"^([^:/]+)(?::(\d+))?/(.+)$");
            NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder
            {
                Host = source.Groups[1].Value,
                Port = source.Groups[2].Success ? int.Parse(source.Groups[2].Value) : 1521,
                Database = source.Groups[3].Value,
                Username = (string)oracle["User Id"],
                Password = (string)oracle["Password"]
            };
            connection = new NpgsqlConnection(postgres.ConnectionString);
        }

        public string DataSource { get; private set; }

        public void Open()
        {
            connection.Open();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly OracleConnection connection;
        internal readonly NpgsqlCommand command;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            this.connection = connection;
            // Oracle folds unquoted names to upper case, PostgreSQL to lower case; trunc(sysdate) is today.
            commandText = Regex.Replace(commandText, @"trunc\s*\(\s*sysdate\s*\)", "CURRENT_DATE", RegexOptions.IgnoreCase);
            commandText = Regex.Replace(commandText, "\"([A-Z0-9_$#]+)\"", m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
            command = new NpgsqlCommand(commandText, connection.connection);
        }

        // The program shares one connection among its threads: its commands run one at a time.
        internal T Run<T>(Func<T> action)
        {
            lock (connection)
            {
                return action();
            }
        }

        public int ExecuteNonQuery()
        {
            return Run(command.ExecuteNonQuery);
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public sealed class OracleDataAdapter
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(selectCommand.command))
            {
                return selectCommand.Run(() => adapter.Fill(dataSet));
            }
        }
    }
}
