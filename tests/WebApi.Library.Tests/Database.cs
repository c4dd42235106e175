/*
 * Test fixture that resets a small item and group table set on MariaDB, builds a TestDbContext
 * through SetupDatabase from an in-memory connection string, and offers raw SQL helpers that the
 * permission tests use to seed rows.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using net.xBei.WebApi;

namespace WebApi.Library.Tests;

/// <summary>
/// Maps Item onto tq_item; the group table has no entity and is reached only through raw SQL.
/// </summary>
[Table("tq_item")]
public class Item
{
    public int Id { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public DateTime Created { get; set; }
    public int GroupId { get; set; }
}

public class TestDbContext(DbContextOptions<TestDbContext> options) : DbContext(options)
{
    public DbSet<Item> Items { get; set; }
}

/// <summary>
/// A context made by SetupDatabase on MariaDB, over its own tables: groups 1 "水果" and 2 "蔬菜";
/// items 1 apple (1.50, 2024-01-01, group 1), 2 banana (2.00, 2024-02-01, 1), 3 carrot (0.80, 2024-03-01, 2),
/// 4 durian (12.00, 2024-04-01, 1), 5 eggplant (3.20, 2024-05-01, 2).
/// </summary>
public sealed class Database : IDisposable
{
    readonly ServiceProvider provider;
    public TestDbContext Context { get; }

    public Database()
    {
        // Tables are created if absent and then emptied and refilled, so every fixture starts from
        // the same five items whatever earlier runs left.
        Execute("""
            CREATE TABLE IF NOT EXISTS tq_group (Id INT PRIMARY KEY, Title VARCHAR(50) NOT NULL);
            CREATE TABLE IF NOT EXISTS tq_item (Id INT PRIMARY KEY, Name VARCHAR(50) NOT NULL, Price DECIMAL(10,2) NOT NULL, Created DATETIME NOT NULL, GroupId INT NOT NULL);
            DELETE FROM tq_group; DELETE FROM tq_item;
            INSERT INTO tq_group VALUES (1, '水果'), (2, '蔬菜');
            INSERT INTO tq_item VALUES (1, 'apple', 1.50, '2024-01-01', 1), (2, 'banana', 2.00, '2024-02-01', 1),
              (3, 'carrot', 0.80, '2024-03-01', 2), (4, 'durian', 12.00, '2024-04-01', 1), (5, 'eggplant', 3.20, '2024-05-01', 2);
            """);
        // SetupDatabase is given the section ConnectionStrings and the name Default, which this
        // in-memory entry supplies.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:Default"] = Services.MariaDb }).Build();
        provider = new ServiceCollection().SetupDatabase<TestDbContext>(configuration, "ConnectionStrings", "Default").BuildServiceProvider();
        Context = provider.GetRequiredService<TestDbContext>();
    }

    /// <summary>
    /// Opens its own connection per call and returns the first column of the first row as an int; a
    /// batch with no result set gives null, which Convert.ToInt32 turns into 0.
    /// </summary>
    public static int Execute(string sql, params MySqlParameter[] parameters)
    {
        using var connection = new MySqlConnection(Services.MariaDb);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        command.Parameters.AddRange(parameters);
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// Lists controller/action in sys_module and gives the user, through role <paramref name="id"/>, the permission key on it.
    /// </summary>
    public static void Grant(int id, string controller, string action, string key, int userId) => Execute("""
        REPLACE INTO sys_module VALUES (@id, @controller, @action);
        REPLACE INTO sys_permission VALUES (@id, @key);
        DELETE FROM role_permission WHERE ROLE_ID = @id;
        INSERT INTO role_permission VALUES (@id, @id, @id);
        DELETE FROM user_role WHERE ROLE_ID = @id;
        INSERT INTO user_role VALUES (@user, @id);
        """, new("id", id), new("controller", controller), new("action", action), new("key", key), new("user", userId));

    /// <summary>
    /// Disposing the provider also disposes the context it created.
    /// </summary>
    public void Dispose() => provider.Dispose();
}

/// <summary>
/// xUnit creates one Database for all test classes in the database collection and runs them one
/// after another, so they share the seeded rows.
/// </summary>
[CollectionDefinition("database")]
public class DatabaseCollection : ICollectionFixture<Database>;
