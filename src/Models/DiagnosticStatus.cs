/*
 * Outcome of one diagnostic check; Info adds to no count.
 */
namespace Evnovik.Tool.Models
{
	public enum DiagnosticStatus
	{
		Success,
		Warning,
		Error,
		Info
	}
}
