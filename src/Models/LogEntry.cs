/*
 * A log line with its outcome. Both factories stamp Date with the local time at the moment of
 * creation.
 */
using System;

namespace Evnovik.Tool.Models
{
	public class LogEntry
	{
		public DateTime Date { get; set; }

		public string Log { get; set; } =null;

		public bool IsSuccess { get; set; }

		public static LogEntry CreateSuccess(string log) => new LogEntry { Log = log, Date = DateTime.Now, IsSuccess = true };

		public static LogEntry CreateError(string log) => new LogEntry { Log = log, Date = DateTime.Now, IsSuccess = false };
	}
}
