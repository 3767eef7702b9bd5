using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;

namespace Finkit.ManicTime.Shared.Database
{
    /// <summary>
    /// Runs SQL on an open source connection. Named values are bound as parameters: a key K is the
    /// parameter @K of the SQL text.
    /// </summary>
    public static class SqlCeConnectionExtensions
    {
        /// <summary>
        /// The first column of the first row converted to T; default(T) when there is no row or the
        /// value is NULL.
        /// </summary>
        public static T ExecuteScalar<T>(this SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters = null)
        {
            using (var command = CreateCommand(connection, sql, parameters))
            {
                return ValueConversion.To<T>(command.ExecuteScalar());
            }
        }

        public static SourceDataReader ExecuteReader(this SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters = null)
        {
            var command = CreateCommand(connection, sql, parameters);
            return new SourceDataReader(command, command.ExecuteReader());
        }

        private static SqlCeCommand CreateCommand(SqlCeConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
            }

            return command;
        }
    }

    /// <summary>
    /// A forward-only reader over a query's rows, read either with Read() and the typed getters or
    /// by enumerating it, one object[] per row (NULL as null, which the readers' casts to nullable
    /// types and their ?? defaults expect).
    /// </summary>
    public sealed class SourceDataReader : IDisposable, IEnumerable<object[]>
    {
        private readonly SqlCeCommand command;
        private readonly SqlCeDataReader reader;

        internal SourceDataReader(SqlCeCommand command, SqlCeDataReader reader)
        {
            this.command = command;
            this.reader = reader;
        }

        public bool Read() => reader.Read();

        public bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);

        public object GetValue(int ordinal) => reader.GetValue(ordinal);

        public int GetInt32(int ordinal) => ValueConversion.To<int>(reader.GetValue(ordinal));

        public string GetString(int ordinal) => ValueConversion.To<string>(reader.GetValue(ordinal));

        public bool GetBoolean(int ordinal) => ValueConversion.To<bool>(reader.GetValue(ordinal));

        public DateTime GetDateTime(int ordinal) => ValueConversion.To<DateTime>(reader.GetValue(ordinal));

        public IEnumerator<object[]> GetEnumerator()
        {
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                yield return values.Select(value => value is DBNull ? null : value).ToArray();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }

    /// <summary>
    /// Converts a stored value to a declared type: NULL becomes default(T), other values go through
    /// Convert.ChangeType (invariant culture) unless they already have the type.
    /// </summary>
    public static class ValueConversion
    {
        public static T To<T>(object value)
        {
            if (value == null || value is DBNull)
            {
                return default(T);
            }

            if (value is T typed)
            {
                return typed;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace Finkit.ManicTime.Shared.Storage
{
    /// <summary>
    /// Scope of a named reading; the migrator keeps no timings, so it records nothing.
    /// </summary>
    public sealed class ExecutionProfiler : IDisposable
    {
        public static ExecutionProfiler Start(string name)
        {
            return new ExecutionProfiler();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Renders values as the list inside an SQL IN clause: numbers as they are, text quoted with
    /// embedded quotes doubled.
    /// </summary>
    public static class SqlListFormatting
    {
        public static string Format(this IEnumerable<int> values)
        {
            return string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }

        public static string Format(this IEnumerable<string> values)
        {
            return string.Join(",", values.Select(v => "'" + v.Replace("'", "''") + "'"));
        }
    }
}

namespace Finkit.ManicTime.Shared.Monitoring
{
    /// <summary>
    /// Writes notices about the source data (e.g. rows that are referred to but missing) to the
    /// error stream, so they do not mix with the console progress.
    /// </summary>
    public static class GeneralMonitor
    {
        public static void Log(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
