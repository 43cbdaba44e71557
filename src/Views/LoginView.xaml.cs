/*
 * Login screen code-behind that copies the PasswordBox text into LoginViewModel, since WPF cannot
 * bind PasswordBox.Password.
 */
using System.Windows;
using System.Windows.Controls;

using Evnovik.Tool.ViewModels;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for LoginView.xaml
/// </summary>
public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        var viewModel = this.DataContext as LoginViewModel;


        // Copied on every change; if the DataContext is not a LoginViewModel, the password is
        // dropped.
        if (viewModel != null) viewModel.Password = psw.Password;


    }
}
