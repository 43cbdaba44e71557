/*
 * Exposes the current page and the current modal to the main window. It turns each store's change
 * event into PropertyChanged for the properties read from that store.
 */
using Evnovik.Tool.Stores;

namespace Evnovik.Tool.ViewModels
{
	public class MainViewModel : BaseViewModel
	{
		private readonly NavigationStore _navigationStore;
		private readonly ModalNavigationStore _modalNavigationStore;

		public BaseViewModel CurrentViewModel => _navigationStore.CurrentViewModel;
		public BaseViewModel CurrentModalViewModel => _modalNavigationStore.CurrentViewModel;
		public bool IsModalOpen => _modalNavigationStore.IsOpen;

		public MainViewModel(NavigationStore navigationStore, ModalNavigationStore modalNavigationStore)
		{
			_navigationStore = navigationStore;
			_modalNavigationStore = modalNavigationStore;

			_navigationStore.CurrentViewModelChanged += () => OnPropertyChanged(nameof(CurrentViewModel));
			_modalNavigationStore.CurrentViewModelChanged += () =>
			{
				OnPropertyChanged(nameof(CurrentModalViewModel));
				// Opening or closing the modal changes both the modal view model and IsOpen, so
				// both are raised.
				OnPropertyChanged(nameof(IsModalOpen));
			};
		}
	}
}
