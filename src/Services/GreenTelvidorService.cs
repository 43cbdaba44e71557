/*
 * The database fixes for the Green TelviDor variant: reading the newest EF migration, renaming or
 * removing the migrations that variant doesn't have, and marking the products for the next sync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Npgsql;

namespace Evnovik.Tool.Services
{
	public class GreenTelvidorService
	{
		private readonly PgService _pgService = new();

		public async Task<string> GetLastMigrationId(string connectionString)
		{
			await using var conn = new NpgsqlConnection(connectionString);
			await conn.OpenAsync();

			// Migration ids start with their timestamp, so the greatest one is the newest.
			using var cmd = new NpgsqlCommand("SELECT max(\"MigrationId\") FROM \"__EFMigrationsHistory\"", conn);

			return await cmd.ExecuteScalarAsync() as string;
		}

		public Task<bool> UpdateEPOSMigrationIdToVCR(string connectionString)
			=> _pgService.ExecuteQuery(connectionString,
				"UPDATE \"__EFMigrationsHistory\" SET \"MigrationId\" = @toId WHERE \"MigrationId\" = @fromId",
				new Dictionary<string, object> { { "fromId", "20231115103033_EPOS" }, { "toId", "20231115103033_VCR" } });

		public Task<bool> DeleteWorkerCanSetDiscountMigrationAndColumn(string connectionString)
			=> _pgService.ExecuteQuery(connectionString, """
				DELETE FROM "__EFMigrationsHistory" WHERE "MigrationId" = @migrationId;
				ALTER TABLE "Workers" DROP COLUMN "CanSetDiscount";
				""",
				new Dictionary<string, object> { { "migrationId", "20231219053432_Worker_CanSetDiscount" } });

		public Task<bool> SetArticulIdAndNeedSync(string connectionString)
			=> _pgService.ExecuteQuery(connectionString, "UPDATE \"Products\" SET \"ArticulId\" = \"Id\", \"NeedSync\" = true");
	}
}
