/*
 * Maps an int status code to a Color looked up by key in the application resources: only
 * STATUS_OFF yields DimGrayColor, while STATUS_ON, STATUS_EMERGNECY and every other code yield
 * MainRedColor.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BraveTor.Commons
{
    public class ControlStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            switch ((int)value)
            {
                case (int)StatusType.STATUS_ON: // up_alarm
                    return (Color)Application.Current.Resources["MainRedColor"];
                case (int)StatusType.STATUS_EMERGNECY: // up_alarm
                    return (Color)Application.Current.Resources["MainRedColor"];
                case (int)StatusType.STATUS_OFF:
                    return (Color)Application.Current.Resources["DimGrayColor"];
                default:
                    return (Color)Application.Current.Resources["MainRedColor"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so a two-way binding never writes a
            // color back.
            return Binding.DoNothing;
        }

    }
}
