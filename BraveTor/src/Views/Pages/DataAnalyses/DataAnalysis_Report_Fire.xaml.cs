/*
 * Code-behind for the WPF page in DataAnalysis_Report_Fire.xaml; building the page means loading
 * its markup, and everything shown on screen is declared in that XAML rather than here.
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

using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

using System.Windows.Controls.Primitives;
namespace BraveTor.Views.Pages.DataAnalyses
{
    /// <summary>
    /// DataAnalysis_Report_Fire.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataAnalysis_Report_Fire : Page
    {
        /// <summary>
        /// Runs once per new page instance and does only the markup load.
        /// </summary>
        public DataAnalysis_Report_Fire()
        {
            // Instantiates the XAML element tree and assigns named fields; controls referenced by
            // name are only usable once this call has completed.
            InitializeComponent();
        }
    }
}
