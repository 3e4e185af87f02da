/*
 * WPF page code-behind whose content comes entirely from its XAML markup; the constructor hands
 * all setup to the generated InitializeComponent, and this class part holds no state of its own.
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
    /// DataAnalysisPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DataAnalysisPage : Page
    {
        /// <summary>
        /// Runs once for each new DataAnalysisPage instance.
        /// </summary>
        public DataAnalysisPage()
        {
            // Loads the compiled XAML and assigns its named elements; any code added later that
            // touches those elements must come after this call or it will find them null.
            InitializeComponent();
        }
    }
}
