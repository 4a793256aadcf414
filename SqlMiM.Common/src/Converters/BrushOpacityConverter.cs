/*
 * Converts a Brush binding value into a frozen copy whose Opacity comes from the converter
 * parameter, clamped to 0..1. When the value or parameter is null, or the parameter yields no
 * number, the original value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SqlMiM.Common.Converters
{
    public class BrushOpacityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                double opacity = double.NaN;
                Type parameterType = parameter.GetType();

                // Only a boxed double or a string yields an opacity; any other parameter type,
                // such as a boxed int, leaves NaN and the value is returned as is.
                if (typeof(double).IsAssignableFrom(parameterType))
                {
                    opacity = (double)parameter;
                }
                else if (typeof(string).IsAssignableFrom(parameterType))
                {
                    // Parsing follows the binding's culture, so "0,5" reads as 0.5 under a
                    // comma-decimal culture; a failed parse resets to NaN.
                    if (!double.TryParse((string)parameter, NumberStyles.Float | NumberStyles.AllowThousands, culture, out opacity))
                    {
                        opacity = double.NaN;
                    }
                }

                if (double.IsNaN(opacity))
                {
                    return value;
                }

                Brush brush = (Brush)value;

                // clamp the opacity value to be inclusively within the range of 0..1
                if (opacity > 1.0)
                {
                    opacity = 1.0;
                }
                else if (opacity < 0.0)
                {
                    opacity = 0.0;
                }

                // Cloning leaves the source brush untouched, and freezing makes the copy
                // read-only. Example: parameter "1.5" was clamped to 1.0 above.
                brush = brush.Clone();
                brush.Opacity = opacity;
                brush.Freeze();

                value = brush;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("BrushOpacityConverter.ConvertBack not implemented.");
        }
    }
}
