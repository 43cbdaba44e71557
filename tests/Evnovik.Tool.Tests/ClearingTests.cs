/*
 * Runs the clearing statements against PostgreSQL databases built by TestDatabase.CreateAsync,
 * then checks which rows survive. The orders test runs on two schemas, with and without
 * AccountTransactions.WorkerShiftId. The warehouse test runs with and without
 * IngredientWarehouses. The table test empties a table that another table references, then names
 * one that doesn't exist.
 */
using Evnovik.Tool.Services;

namespace Evnovik.Tool.Tests;

/// <summary>
/// DatabaseOperationViewModel reads the registry in its constructor, so these run the statements
/// that its commands run, in their order, through PgService and TruncateScript.
/// </summary>
public class ClearingTests
{
    private readonly PgService _pgService = new();

    /// <summary>
    /// Runs once per schema; the flag decides whether AccountTransactions gets a WorkerShiftId
    /// column, and the branch below follows from that.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task TruncateOrders_ClearsShiftsClosedUpToTheDateOnly(bool transactionsHaveShift)
    {
        // Shift 1 closed late on the date itself, shift 2 the day after, shift 3 is still open.
        var cs = await TestDatabase.CreateAsync("evnovik_orders", $"""
            CREATE TABLE "WorkerShifts" ("Id" int PRIMARY KEY, "Closed" timestamp NOT NULL);
            CREATE TABLE "Orders" ("Id" int PRIMARY KEY, "WorkerShiftId" int REFERENCES "WorkerShifts");
            CREATE TABLE "OrderItems" ("Id" int PRIMARY KEY, "OrderId" int REFERENCES "Orders");
            CREATE TABLE "OrderOutComes" ("Id" int PRIMARY KEY, "OrderId" int REFERENCES "Orders");
            CREATE TABLE "PreOrders" ("Id" int PRIMARY KEY, "OrderId" int REFERENCES "Orders");
            CREATE TABLE "OrderComments" ("Id" int PRIMARY KEY, "OrderId" int REFERENCES "Orders");
            CREATE TABLE "PrePayments" ("Id" int PRIMARY KEY, "CreatedAt" timestamp);
            CREATE TABLE "AccountTransactions" ("Id" int PRIMARY KEY, "CreatedAt" timestamp
                {(transactionsHaveShift ? ", \"WorkerShiftId\" int REFERENCES \"WorkerShifts\"" : "")});
            CREATE TABLE "AccountTransactionHistories" ("Id" int PRIMARY KEY,
                "AccountTransactionId" int REFERENCES "AccountTransactions", "CreatedAt" timestamp);
            CREATE TABLE "Accounts" ("Id" int PRIMARY KEY, "Balance" numeric);
            INSERT INTO "WorkerShifts" VALUES (1, '2026-03-10 23:30'), (2, '2026-03-11 08:00'), (3, '0001-01-01 00:00:00');
            INSERT INTO "Orders" VALUES (1, 1), (2, 2), (3, 3);
            INSERT INTO "OrderItems" VALUES (1, 1), (2, 2), (3, 3);
            INSERT INTO "OrderOutComes" VALUES (1, 1), (2, 2), (3, 3);
            INSERT INTO "PreOrders" VALUES (1, 1), (2, 2), (3, 3);
            INSERT INTO "OrderComments" VALUES (1, 1), (2, 2), (3, 3);
            INSERT INTO "PrePayments" VALUES (1, '2026-03-10 12:00'), (2, '2026-03-11 12:00');
            INSERT INTO "AccountTransactions" VALUES (1, '2026-03-10 12:00'{(transactionsHaveShift ? ", 1" : "")}),
                (2, '2026-03-11 12:00'{(transactionsHaveShift ? ", 2" : "")}), (3, '2026-03-12 12:00'{(transactionsHaveShift ? ", 3" : "")});
            INSERT INTO "AccountTransactionHistories" VALUES (1, 1, '2026-03-10 12:00'), (2, 2, '2026-03-11 12:00'), (3, 3, '2026-03-12 12:00');
            INSERT INTO "Accounts" VALUES (1, 150.5);
            """);
        // The cut-off day is 2026-03-10, inclusive. Shift 1 closed at 23:30 on that day and is
        // cleared, and shift 2, closed on the 11th, stays. Shift 3's year-1 Closed value is
        // earlier than the cut-off, yet the asserts expect it kept, so TruncateWorkerShifts must
        // not treat that value as a closing date.
        var p = new Dictionary<string, object> { { "toDate", new DateTime(2026, 3, 10) } };

        // Asserted rather than branched on, because this schema always gives OrderComments an
        // OrderId.
        Assert.True(await _pgService.ColumnExists(cs, "OrderComments", "OrderId"));
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncateOrderComments, p);
        // PrePayments are cleared by their own CreatedAt day: row 1 on the 10th goes and row 2 on
        // the 11th stays, which gives "2" below.
        await _pgService.ExecuteQuery(cs, "Delete from \"PrePayments\" where Date(\"CreatedAt\") <= @toDate", p);
        // Whether the column exists picks how transactions are cleared: by shift when
        // WorkerShiftId exists, otherwise by CreatedAt day.
        Assert.Equal(transactionsHaveShift, await _pgService.ColumnExists(cs, "AccountTransactions", "WorkerShiftId"));
        if (transactionsHaveShift)
        {
            // Histories go before transactions because they reference them; in the other order the
            // foreign key would reject the delete.
            await _pgService.ExecuteQuery(cs, TruncateScript.TruncateAccountTransactionHistories, p);
            await _pgService.ExecuteQuery(cs, TruncateScript.TruncateAccountTransactions, p);
        }
        else
        {
            // By day, transaction 1 from the 10th goes and 2 and 3 stay. That is the same "2,3" as
            // the shift branch, where transaction 3 belongs to the open shift.
            await _pgService.ExecuteQuery(cs, "Delete from \"AccountTransactionHistories\" where Date(\"CreatedAt\") <= @toDate", p);
            await _pgService.ExecuteQuery(cs, "Delete from \"AccountTransactions\" where Date(\"CreatedAt\") <= @toDate", p);
        }
        // Order children are cleared before Orders, and Orders before WorkerShifts, so no delete
        // removes a row that is still referenced.
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncatePreOrder, p);
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncateOrderOutcomes, p);
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncateOrderItems, p);
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncateOrders, p);
        await _pgService.ExecuteQuery(cs, TruncateScript.TruncateWorkerShifts, p);
        // Every balance is zeroed, with no date filter; 150.5 becomes 0.
        await _pgService.ExecuteQuery(cs, "update \"Accounts\" set \"Balance\" = 0;");

        // Each of these tables must keep exactly the rows tied to shift 2, closed the next day,
        // and to shift 3, still open.
        foreach (var table in new[] { "WorkerShifts", "Orders", "OrderComments", "OrderItems", "OrderOutComes", "PreOrders", "AccountTransactions", "AccountTransactionHistories" })
        {
            Assert.Equal("2,3", await TestDatabase.IdsAsync(cs, table));
        }
        Assert.Equal("2", await TestDatabase.IdsAsync(cs, "PrePayments"));
        // A numeric column reads back as a decimal, so the expected value is 0m.
        Assert.Equal(0m, await TestDatabase.ScalarAsync(cs, "SELECT \"Balance\" FROM \"Accounts\""));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task TruncateWarehouse_EmptiesIngredientWarehousesWhereThereAreAny(bool hasIngredientWarehouses)
    {
        var cs = await TestDatabase.CreateAsync("evnovik_warehouses", """
            CREATE TABLE "Warehouses" ("Id" int PRIMARY KEY);
            INSERT INTO "Warehouses" VALUES (1);
            """ + (hasIngredientWarehouses ? """
            CREATE TABLE "IngredientWarehouses" ("Id" int PRIMARY KEY);
            INSERT INTO "IngredientWarehouses" VALUES (1);
            """ : ""));

        await _pgService.TruncateWarehouse(cs);

        // When IngredientWarehouses exists, only that table is emptied and Warehouses keeps its
        // row; without it, Warehouses itself is emptied.
        Assert.Equal(hasIngredientWarehouses ? "1" : "", await TestDatabase.IdsAsync(cs, "Warehouses"));
        if (hasIngredientWarehouses)
        {
            Assert.Equal("", await TestDatabase.IdsAsync(cs, "IngredientWarehouses"));
        }
    }

    [Fact]
    public async Task TruncateTable_EmptiesTableWithItsReferencesAndPassesOverMissingOne()
    {
        var cs = await TestDatabase.CreateAsync("evnovik_tables", """
            CREATE TABLE "Halls" ("Id" int PRIMARY KEY);
            CREATE TABLE "Tables" ("Id" int PRIMARY KEY, "HallId" int REFERENCES "Halls");
            CREATE TABLE "Units" ("Id" int PRIMARY KEY);
            INSERT INTO "Halls" VALUES (1);
            INSERT INTO "Tables" VALUES (1, 1);
            INSERT INTO "Units" VALUES (1);
            """);

        // Tables references Halls, and the asserts expect emptying Halls to empty Tables as well.
        await _pgService.TruncateTable(cs, "Halls");
        // A table this schema doesn't have; the call must not throw, or the test fails before
        // reaching its asserts.
        await _pgService.TruncateTable(cs, "SemiProductCreationContainers");

        Assert.Equal("", await TestDatabase.IdsAsync(cs, "Halls"));
        Assert.Equal("", await TestDatabase.IdsAsync(cs, "Tables"));
        // Units is unrelated to Halls, so its row stays.
        Assert.Equal("1", await TestDatabase.IdsAsync(cs, "Units"));
    }
}
