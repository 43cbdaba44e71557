/*
 * Checks a full round trip on a two-row table: back it up, change it, recreate the database,
 * restore it, and expect exactly the backed-up rows.
 */
using Evnovik.Tool.Services;

namespace Evnovik.Tool.Tests;

public class BackupRestoreTests
{
    [Fact]
    public async Task Restore_FromBackup_GivesBackTheBackedUpRows()
    {
        var cs = await TestDatabase.CreateAsync("evnovik_backup", """
            CREATE TABLE "Products" ("Id" int PRIMARY KEY, "Name" text);
            INSERT INTO "Products" VALUES (1, 'Чай'), (2, 'Кофе');
            """);
        var pgService = new PgService();
        var dataBaseService = new DataBaseService();
        var pgPath = await pgService.GetPostgesqlPath(cs);
        var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.sql");

        try
        {
            Assert.True(dataBaseService.BackupDataBase(cs, pgPath, file));
            // Row 1 is deleted and row 3 added, so finding ids "1,2" and the name 'Чай' after the
            // restore shows the data came from the file.
            await pgService.ExecuteQuery(cs, """DELETE FROM "Products" WHERE "Id" = 1; INSERT INTO "Products" VALUES (3, 'Сок');""");

            await pgService.DropAndCreateDatabase(cs);
            Assert.True(dataBaseService.RestoreDataBase(cs, pgPath, file));

            Assert.Equal("1,2", await TestDatabase.IdsAsync(cs, "Products"));
            Assert.Equal("Чай", await TestDatabase.ScalarAsync(cs, """SELECT "Name" FROM "Products" WHERE "Id" = 1"""));
        }
        finally
        {
            // The temp file is removed even when an assert fails.
            File.Delete(file);
        }
    }
}
