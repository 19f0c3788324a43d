// Stands in for System.Data.SqlServerCe (SQL Server Compact, Windows only): the members the agent's and the OSD
// handler's log sources call, handing on to SQLite through Mono.Data.Sqlite. The .sdf files opened are SQLite files.
// What SQLite reads otherwise than SQL Server Compact is mended here: `TOP(n)` becomes `LIMIT n`, and ExecuteScalar
// gives a whole number that fits as Int32 (SQL CE's COUNT and int columns) and a date text in SQLite's own form as
// DateTime (SQL CE's MAX over a datetime column; SQLite's aggregates carry no column type).
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        public SqlCeConnection(string connectionString) => Connection = new SqliteConnection(connectionString);

        public void Open() => Connection.Open();

        public void Dispose() => Connection.Dispose();
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private static readonly Regex Top = new Regex(@"SELECT\s+TOP\s*\(\s*(\d+)\s*\)([^()]*)", RegexOptions.IgnoreCase);
        private static readonly string[] DateForms = { "yyyy-MM-dd HH:mm:ss.FFFFFFFK", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd" };
        private readonly SqliteCommand command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SqliteCommand(Top.Replace(commandText, "SELECT$2 LIMIT $1"), connection.Connection);
            Parameters = new SqlCeParameterCollection(command);
        }

        public SqlCeParameterCollection Parameters { get; }

        public int ExecuteNonQuery() => command.ExecuteNonQuery();

        public SqlCeDataReader ExecuteReader() => new SqlCeDataReader(command.ExecuteReader());

        public object ExecuteScalar()
        {
            var value = command.ExecuteScalar();
            if (value is long number && number >= int.MinValue && number <= int.MaxValue)
                return (int)number;
            if (value is string text && DateTime.TryParseExact(text, DateForms, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            return value;
        }

        public void Dispose() => command.Dispose();
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteCommand command;

        internal SqlCeParameterCollection(SqliteCommand command) => this.command = command;

        public void AddWithValue(string parameterName, object value) => command.Parameters.AddWithValue(parameterName, value);
    }

    public sealed class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader) => this.reader = reader;

        public bool Read() => reader.Read();

        public DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);

        public string GetString(int ordinal) => reader.GetString(ordinal);

        public void Dispose() => reader.Dispose();
    }
}
