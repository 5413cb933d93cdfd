using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NetworkConfigurator.Converters
{
    /// <summary>
    /// Turns a value into a Visibility, by the rule the parameter names.
    /// </summary>
    public class ValueToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// For "OccupiedNICs" the value is a list of cards: Visible when at least one card is free,
        /// Collapsed when all are occupied.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)parameter == "OccupiedNICs")
            {
                bool allOccupied = ToolboxControl.AreAllNICsOccupied((ObservableCollection<NetworkInterfaceCard>)value);
                return allOccupied ? Visibility.Collapsed : Visibility.Visible;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
