/*
 * A content control used as an overlay, with an IsOpen dependency property that defaults to false.
 * Its static constructor makes the control use a theme style keyed by the Modal type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Evnovik.Tool.Custom
{
	public class Modal : ContentControl
	{
		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
			nameof(IsOpen),typeof(bool),typeof(Modal),
			new PropertyMetadata(false));

		public bool IsOpen
		{
			get { return (bool)GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		static Modal()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Modal), new FrameworkPropertyMetadata(typeof(Modal)));

			BackgroundProperty.OverrideMetadata(typeof(Modal), new FrameworkPropertyMetadata(CreateDefaultBackground()));
		}

		private static object CreateDefaultBackground()
		{
			var brush = new SolidColorBrush(Colors.Black);
			// A default background of black at 0.3 opacity dims whatever lies behind the overlay.
			brush.Opacity = .3;

			return brush;
		}
	}
}
