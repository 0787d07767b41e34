/*
 * Reads a source database for backup over a connection it owns and disposes. It lists tables,
 * counts rows, streams each table through a reader and reads a few single values such as a
 * configuration entry and the schema version. Subclasses name the engine and may add create
 * statements, last ids and cheaper row estimates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Warehouse.Data.Backup
{
    public abstract class BackupSnapshot : IDisposable
    {
        private DbConnection connection;
        /// <summary>
        /// The command behind the reader last returned by ReadRows. It is kept so that the command
        /// can be disposed later.
        /// </summary>
        private DbCommand rowsCommand;

        protected BackupSnapshot(DbConnection connection)
        {
            this.connection = connection;
        }

        protected DbConnection Connection
        {
            get { return connection; }
        }

        public string NativeFile { get; protected set; }

        public abstract string Engine { get; }

        public abstract IList<string> GetTables();

        protected virtual string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>
        /// The base counts every table exactly with COUNT(*), one query per table; keys ignore
        /// case.
        /// </summary>
        public virtual IDictionary<string, long> EstimateRows(IList<string> tables)
        {
            Dictionary<string, long> rows = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

            foreach (string table in tables)
                rows[table] = CountRows(table);

            return rows;
        }

        public long CountRows(string table)
        {
            using (DbCommand command = CreateCommand("SELECT COUNT(*) FROM " + Quote(table)))
            {
                return Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture);
            }
        }

        public DbDataReader ReadRows(string table)
        {
            // Disposes the previous command, so the reader from the previous call must be finished
            // first: only one table is read at a time. The caller disposes the returned reader.
            rowsCommand?.Dispose();

            rowsCommand = CreateCommand("SELECT * FROM " + Quote(table));
            return rowsCommand.ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// The base has no create statements and returns null.
        /// </summary>
        public virtual IList<string> GetCreateStatements(string table)
        {
            return null;
        }

        /// <summary>
        /// The base has no last ids and returns an empty map that ignores case.
        /// </summary>
        public virtual IDictionary<string, long> GetLastIds()
        {
            return new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        }

        public string GetConfigurationValue(string key, long userId)
        {
            using (DbCommand command = CreateCommand("SELECT `Value` FROM configuration WHERE `Key` = @key AND UserID = @userId"))
            {
                AddParameter(command, "key", key);
                AddParameter(command, "userId", userId);

                object value = command.ExecuteScalar();
                // Returns null both when no row matches and when the stored value is NULL.
                // Otherwise the value is turned into a string in the invariant culture.
                return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public string GetSchemaVersion()
        {
            using (DbCommand command = CreateCommand("SELECT Version FROM system WHERE ProductID = 1"))
            {
                object value = command.ExecuteScalar();
                // Null means the row was not found or its Version is NULL.
                return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        protected virtual DbCommand CreateCommand(string commandText)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            // Unlike the restore side, these commands carry no transaction. A timeout of 0 lets
            // long reads run without a time limit.
            command.CommandTimeout = 0;
            return command;
        }

        protected static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public virtual void Dispose()
        {
            // Disposes the reader's command before closing the connection. Errors from Close are
            // swallowed, so Dispose always completes.
            rowsCommand?.Dispose();
            rowsCommand = null;

            if (connection != null)
            {
                try
                {
                    connection.Close();
                }
                catch (Exception)
                {
                }

                connection.Dispose();
                connection = null;
            }
        }
    }
}
