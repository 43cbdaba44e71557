/*
 * Backs a modal yes/no dialog. The title comes from the first navigation parameter. The two
 * commands close the modal through ModalNavigationStore, passing true for confirm and false for
 * close, and that value becomes the result the navigating caller awaits.
 */
using Evnovik.Tool.Router;
using Evnovik.Tool.Services;
using Evnovik.Tool.Stores;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace Evnovik.Tool.ViewModels
{
    public class ConfirmationViewModel : BaseViewModel, IParameterNavigationService
    {
        private readonly ModalNavigationStore _modalNavigationStore;
        private string title;

        public ICommand CloseCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public ConfirmationViewModel(ModalNavigationStore modalNavigationStore)
        {
            _modalNavigationStore = modalNavigationStore;
            CloseCommand = new RelayCommand(Close);
            ConfirmCommand = new RelayCommand(Confirm);
        }

        private void Confirm()
        {
            _modalNavigationStore.Close(true);
        }
        private void Close()
        {
            _modalNavigationStore.Close(false);
        }

        /// <summary>
        /// Expects at least one parameter: an empty array or a null first element throws here.
        /// </summary>
        public void ParameterInitialize(params object[] parameters)
        {
            Title = parameters[0].ToString();
        }
    }
}
