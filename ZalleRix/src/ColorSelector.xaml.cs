/*
 * Dialog window that edits one ARGB color through four sliders, plus two binding converters for
 * its markup. FColor holds the color. The Color setter pushes each channel to its slider, and
 * every slider move rebuilds FColor with only that channel replaced, so the field and the sliders
 * stay in step both ways. The OK and Cancel buttons set DialogResult, which closes a window opened
 * with ShowDialog and hands the caller true or false before it reads Color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace ZalleRix
{
	/// <summary>
	/// ColorSelector.xaml の相互作用ロジック
	/// </summary>
	public partial class ColorSelector : Window
	{
		Color FColor = Color.FromArgb(255, 128, 128, 128);

		public System.Windows.Media.Color Color
		{
			get
			{
				return FColor;
			}
			set
			{
				FColor = value;
				sliderAlpha.Value = FColor.A;
				sliderRed.Value = FColor.R;
				sliderGreen.Value = FColor.G;
				sliderBlue.Value = FColor.B;
			}
		}

		public ColorSelector()
		{
			InitializeComponent();
		}

		private void window_Loaded(object sender, RoutedEventArgs e)
		{
			sliderAlpha.Value = FColor.A;
			sliderRed.Value = FColor.R;
			sliderGreen.Value = FColor.G;
			sliderBlue.Value = FColor.B;

			sliderRed.Focus();
		}

		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			var s = sender as Slider;
			// Slider values are truncated to byte, so 127.9 gives 127. Any slider not named as the
			// alpha, red or green one is taken to be the blue one.
			if (s.Name == "sliderAlpha")
			{
				FColor = Color.FromArgb((byte)sliderAlpha.Value, FColor.R, FColor.G, FColor.B);
			}
			else if (s.Name == "sliderRed")
			{
				FColor = Color.FromArgb(FColor.A, (byte)sliderRed.Value, FColor.G, FColor.B);
			}
			else if (s.Name == "sliderGreen")
			{
				FColor = Color.FromArgb(FColor.A, FColor.R, (byte)sliderGreen.Value, FColor.B);
			}
			else
			{
				FColor = Color.FromArgb(FColor.A, FColor.R, FColor.G, (byte)sliderBlue.Value);
			}
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

	}

	[ValueConversion(typeof(double), typeof(int))]
	public class IntToHexValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double d = (double)value;
			// The value is truncated first, so 200.7 gives "(0xC8)".
			return String.Format("(0x{0:X2})", (int)d);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Binding.DoNothing;
		}
	}

	public class ColorConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Values arrive in alpha, red, green, blue order and must be boxed doubles, because
			// unboxing to any other type throws.
			byte alpha = (byte)(double)values[0];
			byte red = (byte)(double)values[1];
			byte green = (byte)(double)values[2];
			byte blue = (byte)(double)values[3];

			return System.Windows.Media.Color.FromArgb(alpha, red, green, blue);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

}
