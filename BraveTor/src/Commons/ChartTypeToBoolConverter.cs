/*
 * Compares an int bound value with the integer in the string ConverterParameter, e.g. value 1 with
 * parameter "1" gives true; a non-int value or a non-numeric parameter throws.
 */
using System.Globalization;
using System.Windows.Data;

namespace BraveTor.Commons
{
    public class ChartTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int chartType = (int)value;

            int targetValue = int.Parse((string)parameter);

            return (chartType == targetValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
