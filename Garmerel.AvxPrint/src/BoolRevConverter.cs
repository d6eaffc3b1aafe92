/*
 * Implements a one-way WPF value converter that returns the negation of a bool; the value must be
 * a bool, and converting back always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Garmerel.AvxPrint
{
  /// <summary>
  /// bool値を逆転する
  /// </summary>
  [ValueConversion(typeof(bool), typeof(bool))]
  public sealed class BoolRevConverter : IValueConverter
  {
    #region IValueConverter メンバ

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return !(bool)value;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("BoolRevConverter.ConvertBack is not supported.");
    }

    #endregion
  }
}
