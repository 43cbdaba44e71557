/*
 * PostgreSQL operations on the database a connection string names: finding the bin folder,
 * recreating the database, emptying tables, running a parameterized query and checking that a
 * column exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evnovik.Tool.Services
{
	public interface IPgService
	{
		Task<string> GetPostgesqlPath(string connectionString);

		Task<bool> DropAndCreateDatabase(string connectionString);

		Task<bool> TruncateWarehouse(string connectionString);

		Task<bool> TruncateTable(string connectionString, string tableName);

		Task<bool> ExecuteQuery(string connectionString, string query, IDictionary<string, object> parameters = null);

		Task<bool> ColumnExists(string connectionString, string tableName, string columnName);
	}
}
