/*
 * Confirmation screen that keeps its Yes button disabled during a countdown: a one-second
 * DispatcherTimer decrements Ticks and shows the remaining seconds on the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Evnovik.Tool.Views;
/// <summary>
/// Interaction logic for ConfirmationView.xaml
/// </summary>
public partial class ConfirmationView : UserControl
{
    public ConfirmationView()
    {
        InitializeComponent();
       
        _dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
        _dispatcherTimer.Tick += Cutdown;
        _dispatcherTimer.Start();

        YesBtn.Content = $"Подтвердить ({Ticks})";
        YesBtn.IsEnabled = false;

    }
    private readonly DispatcherTimer _dispatcherTimer = new();
    public int Ticks { get; set; } = 5;

    private void Cutdown(object? sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(
            () =>
            {
                Ticks--;
                YesBtn.Content = $"Подтвердить ({Ticks})";
                // With Ticks starting at 5, the fifth tick reaches zero, enables the button, stops
                // the timer and removes the counter from its caption.
                if (Ticks <= 0)
                {
                    YesBtn.IsEnabled = true;
                    _dispatcherTimer.Stop();
                    YesBtn.Content = "Подтвердить";
                }
            });
    }
}
