using System.Data.Common;
using MySqlConnector;

namespace Warehouse.Data.MySQL;

/// <summary>
/// The provider for a MySQL or MariaDB server.
/// </summary>
public class DataProvider : Warehouse.Data.DataProvider
{
    public DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    protected override DbConnection CreateConnection(string databaseName)
    {
        var builder = new MySqlConnectionStringBuilder {
            Server = Server,
            Port = ServerPort == 0 ? 3306 : ServerPort,
            UserID = User,
            Password = Password,
            ConnectionTimeout = (uint) ConnectTimeout,
            DefaultCommandTimeout = (uint) CommandTimeout,
            CharacterSet = "utf8mb4",
            AllowUserVariables = true
        };
        if (!string.IsNullOrEmpty(databaseName))
            builder.Database = databaseName;
        return new MySqlConnection(builder.ConnectionString);
    }

    private object ExecuteOnServer(string sql, string databaseName, bool scalar)
    {
        using DbConnection connection = CreateConnection(null);
        connection.Open();
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        var parameter = command.CreateParameter();
        parameter.ParameterName = "@name";
        parameter.Value = databaseName;
        command.Parameters.Add(parameter);
        return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
    }

    /// <summary>A database name quoted for the statements that cannot take it as a parameter.</summary>
    private static string Quote(string name) => "`" + name.Replace("`", "``") + "`";

    public override bool CheckDatabaseExists(string databaseName) =>
        !string.IsNullOrEmpty(databaseName) &&
        Convert.ToInt64(ExecuteOnServer("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name", databaseName, true)) > 0;

    protected override void CreateEmptyDatabaseCore(string databaseName) =>
        ExecuteOnServer($"CREATE DATABASE {Quote(databaseName)} CHARACTER SET utf8mb4", databaseName, false);

    public override void DropDatabase(string databaseName)
    {
        if (databaseName == Database)
            Database = null;
        ExecuteOnServer($"DROP DATABASE IF EXISTS {Quote(databaseName)}", databaseName, false);
    }

    protected override string AutoIdColumn => "BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY";
    protected override string LastAutoIdSql => "SELECT LAST_INSERT_ID()";
}
