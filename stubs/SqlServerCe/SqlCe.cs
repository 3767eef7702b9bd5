// Stands in for SQL Server Compact's data provider (System.Data.SqlServerCe), which cannot be had
// here. It hands the work on to SQLite through Microsoft.Data.Sqlite:
// - "Data Source" of the connection string names the database file, which must exist; "Password"
//   is ignored (SQLite files carry none), so opening only proves that the file opens.
// - The same file is attached as "dbo", so names such as [dbo].[TimeSheets] resolve.
// - Values come back as SQL Server Compact returns them, by the column's declared type: INT -> int,
//   BIGINT -> long, NUMERIC -> decimal, BIT -> bool, DATETIME -> DateTime, IMAGE -> byte[]; NULL ->
//   DBNull.Value. Other columns keep SQLite's own types (TEXT -> string, INTEGER -> long).
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly string dataSource;

        static SqlCeConnection()
        {
            SQLitePCL.Batteries.Init();
        }

        public SqlCeConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            dataSource = (string)builder["Data Source"];
            connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = dataSource,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
        }

        public void Open()
        {
            connection.Open();
            using (var attach = connection.CreateCommand())
            {
                attach.CommandText = "ATTACH DATABASE $file AS dbo";
                attach.Parameters.AddWithValue("$file", dataSource);
                attach.ExecuteNonQuery();
            }
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(connection.CreateCommand());
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        internal SqlCeCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public string CommandText
        {
            get => command.CommandText;
            set => command.CommandText = value;
        }

        public SqlCeParameterCollection Parameters { get; }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(command.ExecuteReader());
        }

        /// <summary>
        /// The first column of the first row, or null when there is no row.
        /// </summary>
        public object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public sealed class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value ?? DBNull.Value);
        }
    }

    public sealed class SqlCeDataReader : IDisposable
    {
        private static readonly Dictionary<string, Func<SqliteDataReader, int, object>> ByDeclaredType =
            new Dictionary<string, Func<SqliteDataReader, int, object>>(StringComparer.OrdinalIgnoreCase)
            {
                { "INT", (r, i) => r.GetInt32(i) },
                { "BIGINT", (r, i) => r.GetInt64(i) },
                { "NUMERIC", (r, i) => r.GetDecimal(i) },
                { "BIT", (r, i) => r.GetBoolean(i) },
                { "DATETIME", (r, i) => r.GetDateTime(i) },
                { "IMAGE", (r, i) => r.GetFieldValue<byte[]>(i) }
            };

        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public int FieldCount => reader.FieldCount;

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsDBNull(int ordinal)
        {
            return reader.IsDBNull(ordinal);
        }

        public object GetValue(int ordinal)
        {
            if (reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }

            var declaredType = reader.GetDataTypeName(ordinal);
            var parenthesis = declaredType.IndexOf('(');
            if (parenthesis >= 0)
            {
                declaredType = declaredType.Substring(0, parenthesis);
            }

            return ByDeclaredType.TryGetValue(declaredType.Trim(), out var read) ? read(reader, ordinal) : reader.GetValue(ordinal);
        }

        public int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }

            return count;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
