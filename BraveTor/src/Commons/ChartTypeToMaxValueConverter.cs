/*
 * Maps an int chart type to a maximum: 0 gives 110 and any other value gives 5; a non-int value
 * throws on the cast.
 */
using System.Globalization;
using System.Windows.Data;

namespace BraveTor.Commons
{
    public class ChartTypeToMaxValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)value == 0  ? 110 : 5);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
