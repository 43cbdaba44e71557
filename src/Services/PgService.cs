/*
 * Runs PostgreSQL maintenance through Npgsql. Path lookup and drop-and-recreate switch to the
 * postgres maintenance database, because a database cannot be dropped while connected to it. The
 * other calls use the connection string as given. Each call opens and disposes its own connection.
 * The bool methods return true once their statements finish, and failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;

namespace Evnovik.Tool.Services
{
	public class PgService : IPgService
	{
		public PgService()
		{

		}

		public async Task<string> GetPostgesqlPath(string connectionString)
		{
			string path = string.Empty;

			var builder = new NpgsqlConnectionStringBuilder(connectionString);
			builder.Database = "postgres";

			await using (var connection = new NpgsqlConnection(builder.ConnectionString))
			{
				await connection.OpenAsync();

				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"show data_directory;";
					await using (var reader = await command.ExecuteReaderAsync())
					{
						if (await reader.ReadAsync())
						{
							path = reader.GetString(0);
						}
					}
				}
			}

			// Swaps the last case-sensitive "data" for "bin", so C:\PG\data becomes C:\PG\bin. If
			// no row came back, the empty path is returned unchanged.
			var index = path.LastIndexOf("data", StringComparison.Ordinal);
			return index < 0 ? path : path.Remove(index, 4).Insert(index, "bin");
		}

		private string _password;
		private string _port;
		private string _database;

		public async Task<bool> DropAndCreateDatabase(string connectionString)
		{
			// This sets _database, so it must run before databaseName is built.
			SplitConnectionString(connectionString);

			var builder = new NpgsqlConnectionStringBuilder(connectionString);
			builder.Database = "postgres";

			// Doubles embedded quotes so the name can sit inside a quoted identifier; my"db
			// becomes "my""db".
			var databaseName = _database.Replace("\"", "\"\"");

			await using (var connection = new NpgsqlConnection(builder.ConnectionString))
			{
				await connection.OpenAsync();

				//Drop db
				using (var command = connection.CreateCommand())
				{
					// FORCE ends other sessions on that database so they cannot block the drop. IF
					// EXISTS lets a run with no existing database succeed.
					command.CommandText = $"Drop database IF EXISTS \"{databaseName}\" WITH (FORCE);";
					await command.ExecuteNonQueryAsync();
				}

				// The drop ended the pooled connections to the database: let none of them be reused.
				NpgsqlConnection.ClearAllPools();

				//create db
				using (var command = connection.CreateCommand())
				{
					command.CommandText = $"Create database \"{databaseName}\";";
					await command.ExecuteNonQueryAsync();
				}
			}

			return true;
		}

		private void SplitConnectionString(string connectionString)
		{
			// Expects the segments in a fixed order. For example,
			// Server=h;port=5432;Database=shop;User Id=u;Pwd=p gives port 5432, database shop and
			// password p. Fewer than five segments throw, and the prefixes are stripped
			// case-sensitively.
			var values = connectionString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

			_port = values[1].Replace("port=", "").Trim();
			_database = values[2].Replace("Database=", "").Trim();
			_password = values[4].Replace("Pwd=", "").Trim();
		}

		public async Task<bool> TruncateWarehouse(string connectionString)
		{
			var builder = new NpgsqlConnectionStringBuilder(connectionString);

			await using (var connection = new NpgsqlConnection(builder.ConnectionString))
			{
				await connection.OpenAsync();

				// Empties IngredientWarehouses if it exists in the public schema, and Warehouses
				// otherwise. CASCADE also empties tables that reference the truncated one.
				var query = @"DO $$
DECLARE 
    ingredient_warehouse_exists BOOLEAN;
BEGIN
    SELECT EXISTS (
        SELECT 1
        FROM information_schema.tables
        WHERE table_schema = 'public'
          AND table_name = 'IngredientWarehouses'
    )
    INTO ingredient_warehouse_exists;

    IF ingredient_warehouse_exists THEN
        TRUNCATE TABLE ""IngredientWarehouses"" cascade;
    ELSE
        TRUNCATE TABLE ""Warehouses"" cascade;
    END IF;
END $$;
";
				//clear table
				using (var command = connection.CreateCommand())
				{
					command.CommandText = query;
					
					await command.ExecuteNonQueryAsync();
				}

			}

			return true;
		}

		public async Task<bool> TruncateTable(string connectionString, string tableName)
		{
			return await ExecuteQuery(connectionString, @"
				SELECT set_config('tool.truncate_table', @tableName, false);
				DO $$
BEGIN
    IF to_regclass(format('public.%I', current_setting('tool.truncate_table'))) IS NOT NULL THEN
        EXECUTE format('TRUNCATE TABLE %I CASCADE', current_setting('tool.truncate_table'));
    END IF;
END $$;

",
				new Dictionary<string, object> { { "tableName", tableName } }
			);
		}

		public async Task<bool> ExecuteQuery(string connectionString, string query, IDictionary<string, object> parameters = null)
		{
			await using var conn = new NpgsqlConnection(connectionString);
			await conn.OpenAsync();

			using var cmd = new NpgsqlCommand(query, conn);
			if (parameters != null)
			{
				foreach (var p in parameters)
					cmd.Parameters.AddWithValue(p.Key, p.Value);
			}

			await cmd.ExecuteNonQueryAsync();
			return true;
		}

		public async Task<bool> ColumnExists(string connectionString, string tableName, string columnName)
		{
			await using var conn = new NpgsqlConnection(connectionString);
			await conn.OpenAsync();
			// Not filtered by schema, so a match in any schema counts.
			string query = @"SELECT EXISTS (
	SELECT 1 FROM information_schema.columns
	WHERE table_name = @tableName AND column_name = @columnName
)";
			using var cmd = new NpgsqlCommand(query, conn);
			cmd.Parameters.AddWithValue("tableName", tableName);
			cmd.Parameters.AddWithValue("columnName", columnName);

			// A null or non-bool scalar yields false instead of throwing.
			return await cmd.ExecuteScalarAsync() is bool exists && exists;
		}
	}	
}
