/*
 * Dumps a database into a plain SQL file with pg_dump and runs such a file back into it with psql,
 * both taken from the PostgreSQL bin folder that PgService.GetPostgesqlPath found. The password
 * goes through PGPASSWORD, never on the command line.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Npgsql;

namespace Evnovik.Tool.Services
{
	public class DataBaseService
	{
		public bool BackupDataBase(string connectionString, string pgPath, string filePath)
			=> Run(connectionString, pgPath, "pg_dump", "--format=plain", "--file", filePath);

		public bool RestoreDataBase(string connectionString, string pgPath, string filePath)
			=> Run(connectionString, pgPath, "psql", "--quiet", "--file", filePath);

		/// <summary>
		/// Runs the program against the connection string's database and waits for it to end; true
		/// when it ends without an error.
		/// </summary>
		private static bool Run(string connectionString, string pgPath, string program, params string[] arguments)
		{
			var builder = new NpgsqlConnectionStringBuilder(connectionString);
			var startInfo = new ProcessStartInfo(Path.Combine(pgPath, program))
			{
				UseShellExecute = false,
				CreateNoWindow = true
			};
			foreach (var argument in new[] { "--host", builder.Host, "--port", builder.Port.ToString(),
				"--username", builder.Username, "--dbname", builder.Database }.Concat(arguments))
			{
				startInfo.ArgumentList.Add(argument);
			}
			startInfo.Environment["PGPASSWORD"] = builder.Password;

			using var process = Process.Start(startInfo);
			process.WaitForExit();
			return process.ExitCode == 0;
		}
	}
}
