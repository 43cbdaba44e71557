/*
 * Checks GreenTelvidorService against a PostgreSQL database rebuilt for each test, holding an EF
 * migrations history table, a Workers table and a Products table. Each test seeds the database
 * through CreateAsync, calls one or more service methods, then reads the outcome back with plain
 * SQL through TestDatabase.
 */
using Evnovik.Tool.Services;

namespace Evnovik.Tool.Tests;

public class GreenTelvidorTests
{
    private readonly GreenTelvidorService _service = new();

    /// <summary>
    /// Every call drops and recreates the same "evnovik_green" database, so no test sees another's
    /// data. The migrations SQL runs after the seed rows, and an empty string leaves only the
    /// schema, one worker and products 10 and 20.
    /// </summary>
    private static Task<string> CreateAsync(string migrations) => TestDatabase.CreateAsync("evnovik_green", $"""
        CREATE TABLE "__EFMigrationsHistory" ("MigrationId" varchar(150) PRIMARY KEY, "ProductVersion" varchar(32) NOT NULL);
        CREATE TABLE "Workers" ("Id" int PRIMARY KEY, "CanSetDiscount" boolean NOT NULL DEFAULT false);
        CREATE TABLE "Products" ("Id" int PRIMARY KEY, "ArticulId" int, "NeedSync" boolean NOT NULL DEFAULT false);
        INSERT INTO "Workers" VALUES (1, true);
        INSERT INTO "Products" ("Id") VALUES (10), (20);
        {migrations}
        """);

    [Fact]
    public async Task GetLastMigrationId_IsNullWithoutMigrations()
    {
        var cs = await CreateAsync("");

        Assert.Null(await _service.GetLastMigrationId(cs));
    }

    [Fact]
    public async Task CanSetDiscountDatabase_IsFixedAsStartDbOperationsDoes()
    {
        var cs = await CreateAsync("""
            INSERT INTO "__EFMigrationsHistory" VALUES
                ('20231219053432_Worker_CanSetDiscount', '7.0'), ('20230101000000_Initial', '7.0'), ('20231115103033_EPOS', '7.0');
            """);
        // The expected id is the lexically greatest one, although it was inserted first, so the
        // insertion order of the rows does not decide the answer.
        Assert.Equal("20231219053432_Worker_CanSetDiscount", await _service.GetLastMigrationId(cs));

        await _service.UpdateEPOSMigrationIdToVCR(cs);
        await _service.DeleteWorkerCanSetDiscountMigrationAndColumn(cs);

        // Ordering inside string_agg makes the text stable: the EPOS row keeps its timestamp under
        // the VCR name, and the CanSetDiscount row is gone.
        Assert.Equal("20230101000000_Initial,20231115103033_VCR", await TestDatabase.ScalarAsync(cs,
            """SELECT string_agg("MigrationId", ',' ORDER BY "MigrationId") FROM "__EFMigrationsHistory" """));
        Assert.False(await new PgService().ColumnExists(cs, "Workers", "CanSetDiscount"));
        // Worker 1 must survive the column drop.
        Assert.Equal("1", await TestDatabase.IdsAsync(cs, "Workers"));
    }

    [Fact]
    public async Task SetArticulIdAndNeedSync_MarksEveryProduct()
    {
        var cs = await CreateAsync("");

        await _service.SetArticulIdAndNeedSync(cs);

        // initcap turns the boolean text "true" into "True". ArticulId is expected to equal each
        // product's own Id, for example 10:True for product 10.
        Assert.Equal("10:True,20:True", await TestDatabase.ScalarAsync(cs,
            """SELECT string_agg("ArticulId" || ':' || initcap("NeedSync"::text), ',' ORDER BY "Id") FROM "Products" """));
    }
}
