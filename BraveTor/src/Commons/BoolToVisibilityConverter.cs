/*
 * WPF converter with inverted sense: true hides the element, while false or any non-bool value
 * shows it; ConvertBack returns null.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BraveTor.Commons
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool v = (bool)value;
                // Collapsed rather than Hidden, so a true value also frees the element's layout
                // space.
                return (v ? Visibility.Collapsed : Visibility.Visible);
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
