/*
 * WPF page defined by DataAnalysis_MultiFire_Sensor.xaml, with code-behind limited to loading that
 * markup at construction and holding no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using System.Windows.Threading;
using Wpf.Ui.Controls;
using MessageBoxResult = Wpf.Ui.Controls.MessageBoxResult;
using ListViewItem = Wpf.Ui.Controls.ListViewItem;
using System.Windows.Media.Animation;

using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Extensions;
using LiveChartsCore.SkiaSharpView.Painting;

using BraveTor.Models;
using BraveTor.Services;

using Page = System.Windows.Controls.Page;
using SkiaGradientTile = SkiaSharp.SKShaderTileMode;
using SkiaSharp;
using Wpf.Ui;

using System.Windows.Controls.Primitives;
namespace BraveTor.Views.Pages.DataAnalyses
{
    /// <summary>
    /// DataAnalysis_MultiFire_Sensor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataAnalysis_MultiFire_Sensor : Page
    {
        /// <summary>
        /// Runs once for each new page instance.
        /// </summary>
        public DataAnalysis_MultiFire_Sensor()
        {
            // Creates the markup's controls and wires the events the XAML declares; any further
            // setup that touches named controls belongs after this call.
            InitializeComponent();
        }
    }
}
