/*
 * Code-behind for the restore screen; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for RestoreView.xaml
/// </summary>
public partial class RestoreView : UserControl
{
    public RestoreView()
    {
        InitializeComponent();
    }
}
