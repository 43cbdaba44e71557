/*
 * Code-behind for the diagnostics screen, plus two one-way value converters that turn a
 * DiagnosticStatus into a display symbol and a brush.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Evnovik.Tool.Models;

namespace Evnovik.Tool.Views;

/// <summary>
/// Interaction logic for DiagnosticView.xaml
/// </summary>
public partial class DiagnosticView : UserControl
{
    public DiagnosticView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// Конвертер статуса диагностики в иконку
/// </summary>
public class StatusToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DiagnosticStatus status)
        {
            // Each known status maps to its own symbol; an unlisted enum value falls to "?".
            return status switch
            {
                DiagnosticStatus.Success => "✓",
                DiagnosticStatus.Warning => "⚠",
                DiagnosticStatus.Error => "✗",
                DiagnosticStatus.Info => "ℹ",
                _ => "?"
            };
        }
        // Null or any non-DiagnosticStatus value also yields "?", so a mismatched binding shows a
        // placeholder instead of failing.
        return "?";
    }

    /// <summary>
    /// Throws because a symbol cannot be mapped back; bind only in one-way mode.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Конвертер статуса диагностики в цвет
/// </summary>
public class StatusToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is DiagnosticStatus status)
        {
            // A new brush is created on every call; unknown statuses get gray.
            return status switch
            {
                DiagnosticStatus.Success => new SolidColorBrush(Color.FromRgb(46, 125, 50)),
                DiagnosticStatus.Warning => new SolidColorBrush(Color.FromRgb(239, 108, 0)),
                DiagnosticStatus.Error => new SolidColorBrush(Color.FromRgb(198, 40, 40)),
                DiagnosticStatus.Info => new SolidColorBrush(Color.FromRgb(21, 101, 192)),
                _ => new SolidColorBrush(Colors.Gray)
            };
        }
        // Values that are not a DiagnosticStatus, including null, are drawn gray.
        return new SolidColorBrush(Colors.Gray);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
