/*
 * Gives a page control a render transform made of scale, skew, rotate and translate, anchored at
 * the top-left, and keeps the four parts as fields that other code can set. Each size change with
 * a usable size calls ScaleToFill on the control.
 */
using BraveTor.Commons;
using BraveTor.ViewModels.Pages;
using BraveTor.Views.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BraveTor.ViewModels.UserControls
{
    internal class PageUserControlViewModel : NotifyPropertyChanged
    {
        internal ScaleTransform sct;
        internal SkewTransform skt;
        internal RotateTransform rt;
        internal TranslateTransform tt;

        public PageUserControlViewModel(PageUserControl _pageUserControl)
        {
            // The order sets how they compose: scale, skew and rotate act first, and the translate
            // is applied last in unscaled units.
            TransformGroup group = new TransformGroup();
            sct = new ScaleTransform();
            group.Children.Add(sct);
            skt = new SkewTransform();
            group.Children.Add(skt);
            rt = new RotateTransform();
            group.Children.Add(rt);
            tt = new TranslateTransform();
            group.Children.Add(tt);
            _pageUserControl.RenderTransform = group;
            _pageUserControl.RenderTransformOrigin = new Point(0.0, 0.0);

            _pageUserControl.SizeChanged += ZoomAndPanControl_SizeChanged;
        }

        private void ZoomAndPanControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PageUserControl? uc = sender as PageUserControl;

            if (uc != null)
            {
                // Skips empty or unmeasured sizes, so ScaleToFill only runs once the control has a
                // positive laid-out size.
                if (e.NewSize.Width <= 0 || e.NewSize.Height <= 0 || uc.ActualWidth <= 0 || uc.ActualHeight <= 0)
                {
                    return;
                }

                uc.ScaleToFill();
            }
        }

    }
}
