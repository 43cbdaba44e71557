/*
 * Shell window; App creates it through the container and sets its DataContext.
 */
using System.Windows;

namespace Evnovik.Tool;
/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
