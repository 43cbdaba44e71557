/*
 * Runs the full diagnostic scan; the tests swap in a fake.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evnovik.Tool.Models;

namespace Evnovik.Tool.Services
{
	public interface IDiagnosticService
	{
		Task<List<DiagnosticResult>> RunFullDiagnosticAsync();
	}
}
