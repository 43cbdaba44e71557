/*
 * Holds the PostgreSQL DELETE statements that purge sales data belonging to worker shifts closed
 * on or before the date bound to the :toDate parameter. Every statement applies the same shift
 * filter, so all tables are cut at the same boundary. The child-table statements find their rows
 * only by joining through Orders and WorkerShifts. They must therefore run before TruncateOrders
 * and TruncateAccountTransactions, and those before TruncateWorkerShifts. Once the parent rows are
 * gone the joins match nothing and the child rows stay behind.
 */
namespace Evnovik.Tool
{
    public static class TruncateScript
    {

        /// <summary>
        /// Removes returns of orders from qualifying shifts. The != test skips shifts whose Closed
        /// still holds the DateTime.MinValue default, so open shifts are never touched. DATE()
        /// drops the time, so a shift closed late in the evening of toDate itself still qualifies.
        /// </summary>
        public static string TruncateReturnOrder = """
                                                      DELETE FROM "OrderReturns" r
                                                   USING "Orders" o, "WorkerShifts" ws
                                                   WHERE r."OrderId" = o."Id"
                                                     AND o."WorkerShiftId" = ws."Id"
                                                     AND ws."Closed"  != '0001-01-01 00:00:00'
                                                     AND DATE(ws."Closed") <= :toDate;
                                                   """;
        /// <summary>
        /// Same join and shift filter as above, applied to pre-orders attached to those orders.
        /// </summary>
        public static string TruncatePreOrder = """
                                                   DELETE FROM "PreOrders" p
                                                USING "Orders" o, "WorkerShifts" ws
                                                WHERE p."OrderId" = o."Id"
                                                  AND o."WorkerShiftId" = ws."Id"
                                                  AND ws."Closed"  != '0001-01-01 00:00:00'
                                                  AND DATE(ws."Closed") <= :toDate;
                                                """;
        /// <summary>
        /// Removes order outcomes; the trailing blank line inside the literal only adds whitespace
        /// to the SQL.
        /// </summary>
        public static string TruncateOrderOutcomes = """
                                                        DELETE FROM "OrderOutComes" oc
                                                     USING "Orders" o, "WorkerShifts" ws
                                                     WHERE oc."OrderId" = o."Id"
                                                       AND o."WorkerShiftId" = ws."Id"
                                                       AND ws."Closed" != '0001-01-01 00:00:00'
                                                       AND DATE(ws."Closed") <= :toDate;

                                                     """;
        /// <summary>
        /// Removes the comments of orders from qualifying shifts through the same join.
        /// </summary>
        public static string TruncateOrderComments = """
                                                        DELETE FROM "OrderComments" c
                                                     USING "Orders" o, "WorkerShifts" ws
                                                     WHERE c."OrderId" = o."Id"
                                                       AND o."WorkerShiftId" = ws."Id"
                                                       AND ws."Closed" != '0001-01-01 00:00:00'
                                                       AND DATE(ws."Closed") <= :toDate;
                                                     """;
        /// <summary>
        /// Removes order debts through the same Orders-to-WorkerShifts join.
        /// </summary>
        public static string TruncateOrderDebts = """
                                                     DELETE FROM "OrderDebts" d
                                                  USING "Orders" o, "WorkerShifts" ws
                                                  WHERE d."OrderId" = o."Id"
                                                    AND o."WorkerShiftId" = ws."Id"
                                                    AND ws."Closed"  != '0001-01-01 00:00:00'
                                                    AND DATE(ws."Closed") <= :toDate;
                                                  """;
        /// <summary>
        /// Removes order lines; like the statements above, it must run before TruncateOrders, which
        /// deletes the Orders rows this join depends on.
        /// </summary>
        public static string TruncateOrderItems = """
                                                     DELETE FROM "OrderItems" oi
                                                  USING "Orders" o, "WorkerShifts" ws
                                                  WHERE oi."OrderId" = o."Id"
                                                    AND o."WorkerShiftId" = ws."Id"
                                                    AND ws."Closed" != '0001-01-01 00:00:00'
                                                    AND DATE(ws."Closed") <= :toDate;

                                                  """;
        /// <summary>
        /// Deletes the orders themselves with a single join to WorkerShifts; it must precede
        /// TruncateWorkerShifts for the same reason.
        /// </summary>
        public static string TruncateOrders = """
                                                 DELETE FROM "Orders" o
                                              USING "WorkerShifts" ws
                                              WHERE o."WorkerShiftId" = ws."Id"
                                                AND ws."Closed" != '0001-01-01 00:00:00'
                                                AND DATE(ws."Closed") <= :toDate;

                                              """;
        /// <summary>
        /// Runs last: it deletes the shift rows every other statement filters on, applying the same
        /// closed and date tests directly without a join.
        /// </summary>
        public static string TruncateWorkerShifts = """
                                                    DELETE FROM "WorkerShifts"
                                                    WHERE "Closed" != '0001-01-01 00:00:00'
                                                      AND DATE("Closed") <= :toDate;
                                                    """;
        /// <summary>
        /// Removes history rows of account transactions from qualifying shifts, reaching the shift
        /// through AccountTransactions, so it must run before TruncateAccountTransactions.
        /// </summary>
        public static string TruncateAccountTransactionHistories = """
                                                     DELETE FROM "AccountTransactionHistories" ath
                                                     USING "AccountTransactions" at, "WorkerShifts" ws
                                                     WHERE ath."AccountTransactionId" = at."Id"
                                                       AND at."WorkerShiftId" = ws."Id"
                                                       AND ws."Closed" != '0001-01-01 00:00:00'
                                                       AND DATE(ws."Closed") <= :toDate;
                                                     """;  
        /// <summary>
        /// Deletes the account transactions themselves; it joins WorkerShifts and so must also run
        /// before TruncateWorkerShifts.
        /// </summary>
        public static string TruncateAccountTransactions = """
                                                      DELETE FROM "AccountTransactions" at
                                                      USING "WorkerShifts" ws
                                                      WHERE at."WorkerShiftId" = ws."Id"
                                                        AND ws."Closed" != '0001-01-01 00:00:00'
                                                        AND DATE(ws."Closed") <= :toDate;
                                                      """;
    }
}
