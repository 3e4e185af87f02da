/*
 * Code-behind whose constructor only loads the view's markup; this part of the partial class adds
 * no other logic.
 */
using BraveTor.Views.UserControls;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Wpf.Ui.Controls;
using Timer = System.Timers.Timer;

namespace BraveTor.Views.Pages
{
    /// <summary>
    /// Interaction logic for MonitoringPage_Total.xaml
    /// </summary>
    public partial class MonitoringPage_Total
    {
        public MonitoringPage_Total()
        {
            // Named elements from the markup stay null until this call runs.
            InitializeComponent();
        }
    }
}
