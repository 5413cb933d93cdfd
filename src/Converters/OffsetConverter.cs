using System;
using System.Globalization;
using System.Windows.Data;

namespace NetworkConfigurator.Converters
{
    /// <summary>
    /// Keeps a link end on the centre of the device it is bound to. The parameter is half the
    /// device's width or height.
    /// </summary>
    public class OffsetConverter : IValueConverter
    {
        /// <summary>
        /// The device's coordinate plus the parameter gives the end's coordinate.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value + (double)parameter;
        }

        /// <summary>
        /// The end's coordinate minus the parameter gives the device's coordinate.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value - (double)parameter;
        }
    }
}
