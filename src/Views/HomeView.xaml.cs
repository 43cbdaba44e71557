/*
 * Code-behind for the home screen; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for HomeView.xaml
/// </summary>
public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }
}
