/*
 * Maps an int chart type to a minimum: 0 gives -20 and any other value gives 0; a non-int value
 * throws on the cast.
 */
using System.Globalization;
using System.Windows.Data;

namespace BraveTor.Commons
{
    public class ChartTypeToMinValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((int)value == 0 ? -20 : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
