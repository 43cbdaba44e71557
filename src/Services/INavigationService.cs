/*
 * Contracts for switching views, and for view models that take navigation parameters.
 */
using System.Threading.Tasks;

namespace Evnovik.Tool.Services
{
	public interface INavigationService
	{
		void Navigate(params object[] parameters);

		Task<object> AsyncNavigation(params object[] parameters);
	}

	public interface IParameterNavigationService
	{
		void ParameterInitialize(params object[] parameters);
	}
}
