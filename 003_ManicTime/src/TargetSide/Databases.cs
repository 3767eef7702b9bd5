using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases
{
    /// <summary>
    /// A database that hands out one transaction at a time.
    /// </summary>
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// Work done inside one open transaction; disposing it without Commit rolls the work back.
    /// </summary>
    public interface IDatabaseTransaction : IDisposable
    {
        Task<int> ExecuteAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        Task<IReadOnlyList<object[]>> QueryAsync(string sql, DbQueryParameter[] parameters, CancellationToken cancellationToken);

        /// <summary>
        /// Creates the table when it is missing, then inserts the rows, each value as a parameter.
        /// </summary>
        Task InsertAsync(DbTable table, DbRow[] rows, CancellationToken cancellationToken);

        void Commit();
    }

    public class DbQueryParameter
    {
        public string Name { get; }
        public object Value { get; }

        private DbQueryParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public static DbQueryParameter Create(string name, object value)
        {
            return new DbQueryParameter(name, value);
        }
    }

    /// <summary>
    /// The values of one row, in the order of the table's columns.
    /// </summary>
    public class DbRow
    {
        public object[] Values { get; }

        public DbRow(params object[] values)
        {
            Values = values;
        }
    }

    /// <summary>
    /// A table by name and columns, with the statement that creates it (and any table that belongs
    /// with it) when it does not exist yet.
    /// </summary>
    public class DbTable
    {
        public string Name { get; }
        public string[] Columns { get; }
        public string[] CreateStatements { get; }

        public DbTable(string name, string[] columns, params string[] createStatements)
        {
            Name = name;
            Columns = columns;
            CreateStatements = createStatements;
        }
    }
}

namespace Shared.Storage.Databases.Sql
{
    public static class DatabaseFactory
    {
        /// <summary>
        /// The target store is a plain SQLite file: the connection string is used as given and the
        /// password is not added, since the bundled SQLite has no encryption.
        /// </summary>
        public static string BuildConnectionString(string connectionString, string password)
        {
            return connectionString;
        }
    }
}
