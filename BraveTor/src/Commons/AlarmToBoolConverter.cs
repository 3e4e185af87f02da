/*
 * WPF converter that yields true only when the bound value's text parses as an integer above zero;
 * ConvertBack throws.
 */
using System.Globalization;
using System.Windows.Data;

namespace BraveTor.Commons
{
    public class AlarmToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            
            // Works on ToString(), so 3 and "3" give true, while "2.5", "abc" and 0 give false.
            if (int.TryParse(value.ToString(), out int alarmValue))
            {
                return alarmValue > 0;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
