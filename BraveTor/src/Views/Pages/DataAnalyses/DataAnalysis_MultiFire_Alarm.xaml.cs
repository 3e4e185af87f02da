/*
 * Code-behind for the WPF page described by DataAnalysis_MultiFire_Alarm.xaml; the constructor
 * does nothing except load that markup, so the page's look and behavior are set in the XAML.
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

using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
namespace BraveTor.Views.Pages.DataAnalyses
{
    /// <summary>
    /// DataAnalysis_MultiFire_Alarm.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataAnalysis_MultiFire_Alarm : Page
    {
        /// <summary>
        /// Runs once per new page instance.
        /// </summary>
        public DataAnalysis_MultiFire_Alarm()
        {
            // Turns the compiled XAML into live controls and sets the named element fields; if
            // this call were removed, the page would render empty and those fields would stay
            // null.
            InitializeComponent();
        }
    }
}
