/*
 * Diagnostic findings. Each result has a category, a title, a status and an ordered list of detail
 * lines. The static factories fix the status, and AddDetail returns the same instance so that
 * details chain onto a factory call.
 */
using System.Collections.Generic;

namespace Evnovik.Tool.Models
{
	public class DiagnosticResult
	{
		public string Category { get; set; } = null;

		public string Title { get; set; } = null;

		public DiagnosticStatus Status { get; set; }

		/// <summary>
		/// Starts as an empty list rather than null, unless a caller replaces it.
		/// </summary>
		public List<DiagnosticDetail> Details { get; set; } = new List<DiagnosticDetail>();

		public static DiagnosticResult CreateSuccess(string category, string title)
					=> new DiagnosticResult { Category = category, Title = title, Status = DiagnosticStatus.Success };

		public static DiagnosticResult CreateWarning(string category, string title)
			=> new DiagnosticResult { Category = category, Title = title, Status = DiagnosticStatus.Warning };

		public static DiagnosticResult CreateError(string category, string title)
			=> new DiagnosticResult { Category = category, Title = title, Status = DiagnosticStatus.Error };

		public static DiagnosticResult CreateInfo(string category, string title)
			=> new DiagnosticResult { Category = category, Title = title, Status = DiagnosticStatus.Info };

		/// <summary>
		/// isBold is stored as IsRecommendation. For example,
		/// CreateWarning("Db","Slow").AddDetail("a").AddDetail("b", true) yields two details, and
		/// only the second is a recommendation.
		/// </summary>
		public DiagnosticResult AddDetail(string message, bool isBold = false)
		{
			Details.Add(new DiagnosticDetail { Message = message, IsRecommendation = isBold });
			return this;
		}
	}

	public class DiagnosticDetail
	{
		public string Message { get; set; } = null;

		public bool IsRecommendation { get; set; }

	}
}
