/*
 * Two one-way WPF converters from bool to Visibility: VisibilityConverter shows the element on
 * true and VisibilityRevConverter shows it on false. Both use Collapsed rather than Hidden, so the
 * element takes no layout space. The input is cast directly to bool, so the bound value must be a
 * bool, and converting back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// bool -> Visibility 
  /// </summary>
  [ValueConversion(typeof(bool), typeof(Visibility))]
  public sealed class VisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return (bool)value ? Visibility.Visible : Visibility.Collapsed;
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException("VisibilityConverter.ConvertBack is not supported.");
    }
  }

  /// <summary>
  /// bool -> Visibility 
  /// </summary>
  [ValueConversion(typeof(bool), typeof(Visibility))]
  public sealed class VisibilityRevConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return (bool)value ? Visibility.Collapsed : Visibility.Visible;
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException("VisibilityRevConverter.ConvertBack is not supported.");
    }
  }
}
