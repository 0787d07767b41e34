/*
 * Writes a backup into a database over a connection that this object owns and disposes. Session
 * setup runs once, on the first call to Begin, CreateSchema or DropTables. A restore then runs
 * inside one transaction: Begin, then for each table BeginTable, AddRow for every row and
 * EndTable, and finally Commit, which flushes the last rows, commits and calls RestoreSession.
 * Rows are buffered and sent as multi-row parameterized INSERTs sized to the engine's limits, and
 * every full batch reuses one cached command per table. Dispose rolls back anything left
 * uncommitted and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Warehouse.Data.Backup
{
    public abstract class BackupRestoreTarget : IDisposable
    {
        /// <summary>
        /// Row arrays waiting for the next INSERT. The references are kept and not copied, so a
        /// caller must not change an array before it has been flushed.
        /// </summary>
        private readonly List<object[]> pending = new List<object[]>();

        protected DbConnection Connection
        {
            get { return connection; }
        }
        private DbConnection connection;
        private System.Data.Common.DbTransaction transaction;
        /// <summary>
        /// The cached INSERT for a full batch of rowsPerInsert rows in the current table. It is
        /// disposed when the table ends.
        /// </summary>
        private DbCommand insert;
        /// <summary>
        /// Null when no table is open; AddRow checks this and EndTable uses it to do nothing.
        /// </summary>
        private string table;
        private int columnCount;
        private int rowsPerInsert;
        private string[] insertColumns;
        /// <summary>
        /// Makes sure PrepareSession runs no more than once for the life of the object.
        /// </summary>
        private bool sessionPrepared;

        protected BackupRestoreTarget(DbConnection connection)
        {
            this.connection = connection;
        }

        protected abstract void PrepareSession();

        protected virtual void RestoreSession()
        {
        }

        public abstract ISet<string> GetTables();

        protected abstract string GetColumnType(BackupValueType type);

        protected virtual int MaxRowsPerInsert
        {
            get { return 1; }
        }

        protected virtual int MaxParameters
        {
            get { return 999; }
        }

        /// <summary>
        /// Doubles any backtick inside the name, so a`b becomes `a``b`.
        /// </summary>
        protected virtual string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        private void EnsureSession()
        {
            if (sessionPrepared)
                return;

            PrepareSession();
            sessionPrepared = true;
        }

        public void Begin()
        {
            EnsureSession();

            // Every command created after this line joins the transaction through CreateCommand.
            // Commit needs Begin to have run first, or there is no transaction to commit.
            transaction = connection.BeginTransaction();
        }

        public void CreateSchema(IEnumerable<string> statements)
        {
            EnsureSession();

            foreach (string statement in statements)
                Execute(statement);
        }

        public void AddColumn(string tableName, BackupColumn column)
        {
            // Runs without EnsureSession, so it relies on an earlier Begin, CreateSchema or
            // DropTables for the session setup.
            Execute($"ALTER TABLE {Quote(tableName)} ADD COLUMN {Quote(column.Name)} {GetColumnType(column.Type)}");
        }

        public void CreateTable(string tableName, IList<BackupColumn> columns)
        {
            Execute($@"CREATE TABLE {Quote(tableName)} ({string.Join(", ", columns.Select(c => Quote(c.Name) + " " + GetColumnType(c.Type)))})");
        }

        public ISet<string> GetColumns(string tableName)
        {
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // WHERE 1 = 0 together with SchemaOnly reads the column names without fetching any
            // rows. The set ignores case.
            using (DbCommand command = CreateCommand("SELECT * FROM " + Quote(tableName) + " WHERE 1 = 0"))
            using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    columns.Add(reader.GetName(i));
            }

            return columns;
        }

        public void BeginTable(string tableName, IList<string> columns, bool largeRows = false)
        {
            // Flushes and closes the previous table first, so its buffered rows go into that table
            // and not into this one.
            EndTable();

            // Empties the table before any rows are loaded, so a restore replaces the existing
            // contents.
            using (DbCommand command = CreateCommand("DELETE FROM " + Quote(tableName)))
            {
                command.ExecuteNonQuery();
            }

            table = tableName;
            columnCount = columns.Count;
            // Limits the batch both by the engine's row limit and by its parameter limit. With 100
            // rows and 999 parameters, 12 columns give min(100, 999/12=83) = 83 rows, or 5 rows
            // with largeRows. The default of 1 row sends one INSERT per row. The outer Max keeps
            // the value at 1 or more.
            rowsPerInsert = Math.Max(1, Math.Min(largeRows ? Math.Min(MaxRowsPerInsert, 5) : MaxRowsPerInsert,
                MaxParameters / Math.Max(1, columnCount)));
            insertColumns = columns.Select(Quote).ToArray();
            // Drops the reference to the old command; EndTable has already disposed it.
            insert = null;
        }

        public void AddRow(object[] values)
        {
            if (table == null)
                throw new InvalidOperationException("BeginTable must be called first.");

            pending.Add(values);

            // Sends the rows as soon as a full batch is buffered. The remainder waits for EndTable
            // or Commit.
            if (pending.Count >= rowsPerInsert)
                Flush();
        }

        public void EndTable()
        {
            if (table == null)
                return;

            Flush();

            insert?.Dispose();
            insert = null;

            table = null;
        }

        private void Flush()
        {
            if (pending.Count == 0)
                return;

            DbCommand command;

            // Only a full batch reuses the cached command. A short final batch gets a command of
            // its own, which is disposed after it runs.
            if (pending.Count == rowsPerInsert && insert != null)
            {
                command = insert;
            }
            else
            {
                command = BuildInsert(pending.Count);

                if (pending.Count == rowsPerInsert)
                {
                    insert?.Dispose();
                    insert = command;
                }
            }

            int index = 0;

            foreach (object[] row in pending)
            {
                // Fills the parameters row by row in the same order BuildInsert numbered them.
                // With 3 columns, row 1 column 0 is @p3. A null becomes DBNull, and a row shorter
                // than the column count throws.
                for (int i = 0; i < columnCount; i++)
                    command.Parameters[index++].Value = row[i] ?? DBNull.Value;
            }

            command.ExecuteNonQuery();

            if (!ReferenceEquals(command, insert))
                command.Dispose();

            pending.Clear();
        }

        private DbCommand BuildInsert(int rows)
        {
            StringBuilder sql = new StringBuilder();

            sql.Append("INSERT INTO ")
               .Append(Quote(table))
               .Append(" (")
               .Append(string.Join(", ", insertColumns))
               .Append(") VALUES ");

            // Created through CreateCommand so that it carries the current transaction; its text
            // is set once the SQL is built.
            DbCommand command = CreateCommand(string.Empty);
            int parameter = 0;

            for (int r = 0; r < rows; r++)
            {
                if (r > 0)
                    sql.Append(", ");

                sql.Append('(');

                for (int c = 0; c < columnCount; c++)
                {
                    if (c > 0)
                        sql.Append(", ");

                    // Numbers the parameters across the whole statement: @p0 up to
                    // @p(rows×columns−1).
                    string name = "@p" + (parameter++).ToString();
                    sql.Append(name);

                    DbParameter dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = name;
                    command.Parameters.Add(dbParameter);
                }

                sql.Append(')');
            }

            command.CommandText = sql.ToString();

            return command;
        }

        /// <summary>Drops every table of the database.</summary>
        public void DropTables()
        {
            EnsureSession();

            // Fetches the table list once and then drops each table in it.
            foreach (string tableName in GetTables())
                Execute("DROP TABLE " + Quote(tableName));
        }

        public void ClearTable(string tableName)
        {
            Execute("DELETE FROM " + Quote(tableName));
        }

        public long CountRows(string tableName)
        {
            using (DbCommand command = CreateCommand("SELECT COUNT(*) FROM " + Quote(tableName)))
            {
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// The base does nothing; engines that keep an auto-increment counter override it.
        /// </summary>
        public virtual void SetLastId(string tableName, long lastId)
        {
        }

        /// <summary>
        /// The base reports no integrity result and returns null.
        /// </summary>
        public virtual string CheckIntegrity()
        {
            return null;
        }

        public void Commit()
        {
            // Flushes the rows still buffered before committing, so none of them are lost.
            EndTable();

            transaction.Commit();
            transaction.Dispose();
            transaction = null;

            // Runs only after a successful commit. If the commit throws, the transaction stays set
            // and Dispose rolls it back.
            RestoreSession();
        }

        protected DbCommand CreateCommand(string commandText)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = commandText;
            // A timeout of 0 lets long statements run without a time limit. The transaction is
            // null until Begin runs.
            command.CommandTimeout = 0;
            command.Transaction = transaction;
            return command;
        }

        protected static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        protected void Execute(string commandText)
        {
            using (DbCommand command = CreateCommand(commandText))
            {
                command.ExecuteNonQuery();
            }
        }

        public virtual void Dispose()
        {
            insert?.Dispose();
            insert = null;

            if (transaction != null)
            {
                try
                {
                    // Rollback errors are swallowed so that disposal always goes on to close the
                    // connection.
                    transaction.Rollback();
                }
                catch (Exception)
                {
                }

                transaction.Dispose();
                transaction = null;
            }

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
