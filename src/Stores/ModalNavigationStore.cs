using System;
using System.Threading.Tasks;
using Evnovik.Tool.ViewModels;

namespace Evnovik.Tool.Stores
{
	public class ModalNavigationStore
	{
		private BaseViewModel _currentViewModel;
		private TaskCompletionSource<object> _result;

		public BaseViewModel CurrentViewModel
		{
			get => _currentViewModel;
			private set
			{
				_currentViewModel = value;
				CurrentViewModelChanged?.Invoke();
			}
		}

		public bool IsOpen => CurrentViewModel != null;

		public event Action CurrentViewModelChanged;

		/// <summary>
		/// Shows the view model in the modal; the task completes with the value that Close hands on.
		/// </summary>
		public Task<object> Open(BaseViewModel viewModel)
		{
			_result = new TaskCompletionSource<object>();
			CurrentViewModel = viewModel;
			return _result.Task;
		}

		public void Close(bool result)
		{
			CurrentViewModel = null;
			_result?.TrySetResult(result);
		}
	}
}
