/*
 * Holds the main page's view model, and every set raises CurrentViewModelChanged, even when the
 * value is the same.
 */
using System;
using Evnovik.Tool.ViewModels;

namespace Evnovik.Tool.Stores
{
	public class NavigationStore
	{
		private BaseViewModel _currentViewModel;

		public BaseViewModel CurrentViewModel
		{
			get => _currentViewModel;
			set
			{
				_currentViewModel = value;
				CurrentViewModelChanged?.Invoke();
			}
		}

		public event Action CurrentViewModelChanged;
	}
}
