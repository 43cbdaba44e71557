/*
 * Code-behind for the database operations screen; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for DatabaseOperationView.xaml
/// </summary>
public partial class DatabaseOperationView : UserControl
{
    public DatabaseOperationView()
    {
        InitializeComponent();
    }
}
