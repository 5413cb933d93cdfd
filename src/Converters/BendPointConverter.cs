using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NetworkConfigurator.Converters
{
    /// <summary>
    /// Gives the point where a link bends: the middle of its two ends, moved sideways (at right
    /// angles to the link) by the link's Offset times Spacing. Offset 0 gives a straight link.
    /// Values: start left, start top, end left, end top, offset; the parameter is "X" or "Y".
    /// </summary>
    public class BendPointConverter : IMultiValueConverter
    {
        /// <summary>
        /// Distance between neighbouring parallel links at their middle.
        /// </summary>
        public const double Spacing = 15;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (Array.IndexOf(values, DependencyProperty.UnsetValue) >= 0)
            {
                return DependencyProperty.UnsetValue;
            }
            double startX = (double)values[0];
            double startY = (double)values[1];
            double endX = (double)values[2];
            double endY = (double)values[3];
            double shift = (int)values[4] * Spacing;

            double length = Math.Sqrt((endX - startX) * (endX - startX) + (endY - startY) * (endY - startY));
            double normalX = length > 0 ? -(endY - startY) / length : 0;
            double normalY = length > 0 ? (endX - startX) / length : 0;
            // The normal is taken with the ends in a fixed order, so that a parallel link drawn
            // the other way round bends to the same side for the same Offset.
            if (endX < startX || (endX == startX && endY < startY))
            {
                normalX = -normalX;
                normalY = -normalY;
            }

            if ((string)parameter == "X")
            {
                return (startX + endX) / 2 + normalX * shift;
            }
            return (startY + endY) / 2 + normalY * shift;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
