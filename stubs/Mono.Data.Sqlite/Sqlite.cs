// Stands in for Mono.Data.Sqlite as DBManager calls it, handed on to Microsoft.Data.Sqlite; "URI=file:path" opens path.
using System;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
    {
        public SqliteConnection(string connectionString) : base(connectionString.Replace("URI=file:", "Data Source=")) { }
    }

    public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
    {
        // Mono takes a name without its prefix ("Token" for @Token); Microsoft.Data.Sqlite wants the prefix.
        public new string ParameterName
        {
            get => base.ParameterName;
            set => base.ParameterName = value.Length > 0 && "@$:".IndexOf(value[0]) < 0 ? "@" + value : value;
        }

        // Mono binds a null value as NULL; Microsoft.Data.Sqlite wants DBNull for that.
        public new object Value
        {
            get => base.Value;
            set => base.Value = value ?? DBNull.Value;
        }
    }

    public class SqliteDataReader
    {
        private readonly Microsoft.Data.Sqlite.SqliteDataReader reader;

        private SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader) => this.reader = reader;

        public static implicit operator SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader) => new SqliteDataReader(reader);

        public bool Read() => reader.Read();

        public int GetValues(object[] values) => reader.GetValues(values);

        public void Close() => reader.Close();
    }
}
