/*
 * Code-behind for the GreenTelvidor integration screen; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for GreenTelvidorIntegrationView.xaml
/// </summary>
public partial class GreenTelvidorIntegrationView : UserControl
{
    public GreenTelvidorIntegrationView()
    {
        InitializeComponent();
    }
}
