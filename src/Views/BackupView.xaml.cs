/*
 * Code-behind for the backup screen; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for BackupView.xaml
/// </summary>
public partial class BackupView : UserControl
{
    public BackupView()
    {
        InitializeComponent();
    }
}
