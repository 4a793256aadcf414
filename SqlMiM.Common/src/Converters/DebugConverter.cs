/*
 * Passes every value through unchanged in both directions, so adding it to a binding gives the
 * same result as having no converter.
 */
using System;
using System.Windows.Data;

namespace SqlMiM.Common.Converters
{
  public class DebugConverter : IValueConverter
  {
    #region IValueConverter Members

    /// <summary>
    /// Ignores targetType, parameter and culture; no conversion is attempted.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }

    #endregion IValueConverter Members
  }
}
