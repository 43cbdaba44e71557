/*
 * Two ways of showing a view model built from a factory. NavigationService replaces the main page
 * in NavigationStore, and ModalNavigationService opens the view model in ModalNavigationStore.
 * Both go through CreateViewModel, which calls the factory again on every navigation. The
 * parameters reach only a view model that implements IParameterNavigationService; any other view
 * model never sees them.
 */
using System;
using System.Threading.Tasks;
using Evnovik.Tool.Stores;
using Evnovik.Tool.ViewModels;

namespace Evnovik.Tool.Services
{
	public class NavigationService<T> : INavigationService where T : BaseViewModel
	{
		private readonly NavigationStore _navigationStore;
		private readonly Func<T> _createViewModel;

		public NavigationService(NavigationStore navigationStore, Func<T> createViewModel)
		{
			_navigationStore = navigationStore;
			_createViewModel = createViewModel;
		}

		public void Navigate(params object[] parameters)
		{
			_navigationStore.CurrentViewModel = CreateViewModel(_createViewModel, parameters);
		}

		public Task<object> AsyncNavigation(params object[] parameters)
		{
			Navigate(parameters);
			// The page has already been switched, so the task completes at once with null.
			return Task.FromResult<object>(null);
		}

		/// <summary>
		/// Creates the view model and hands it the parameters when it takes them.
		/// </summary>
		internal static T CreateViewModel(Func<T> createViewModel, object[] parameters)
		{
			var viewModel = createViewModel();
			(viewModel as IParameterNavigationService)?.ParameterInitialize(parameters);
			return viewModel;
		}
	}

	public class ModalNavigationService<T> : INavigationService where T : BaseViewModel
	{
		private readonly ModalNavigationStore _modalNavigationStore;
		private readonly Func<T> _createViewModel;

		public ModalNavigationService(ModalNavigationStore modalNavigationStore, Func<T> createViewModel)
		{
			_modalNavigationStore = modalNavigationStore;
			_createViewModel = createViewModel;
		}

		public void Navigate(params object[] parameters)
		{
			_ = AsyncNavigation(parameters);
		}

		public Task<object> AsyncNavigation(params object[] parameters)
		{
			// The returned task stays pending until ModalNavigationStore.Close hands back the
			// boxed bool.
			return _modalNavigationStore.Open(NavigationService<T>.CreateViewModel(_createViewModel, parameters));
		}
	}
}
