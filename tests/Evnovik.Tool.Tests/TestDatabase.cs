using System.Text.RegularExpressions;
using Evnovik.Tool.Services;
using Npgsql;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnovik.Tool.Tests;

/// <summary>
/// A fresh database a test on the PostgreSQL that tests/run.sh starts, named in the connection
/// string's own form.
/// </summary>
internal static class TestDatabase
{
    public static string ConnectionString(string database) => Regex.Replace(
        Environment.GetEnvironmentVariable("EVNOVIK_TEST_CONNECTION")
            ?? throw new InvalidOperationException("Run the tests with tests/run.sh"),
        "Database=[^;]*", "Database=" + database);

    public static async Task<string> CreateAsync(string database, string schema)
    {
        var connectionString = ConnectionString(database);
        var pgService = new PgService();
        await pgService.DropAndCreateDatabase(connectionString);
        await pgService.ExecuteQuery(connectionString, schema);
        return connectionString;
    }

    public static async Task<object> ScalarAsync(string connectionString, string query)
    {
        await using var connection = new NpgsqlConnection(connectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(query, connection);
        return await command.ExecuteScalarAsync();
    }

    /// <summary>The ids left in a table, in order, as "1,2".</summary>
    public static async Task<string> IdsAsync(string connectionString, string table)
        => (await ScalarAsync(connectionString, $"SELECT coalesce(string_agg(\"Id\"::text, ',' ORDER BY \"Id\"), '') FROM \"{table}\"")).ToString();
}
