using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.UserControls;
using BraveTor.Views.UserControls;
using BraveTor.Views.Windows;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Shows the floor a worker's tag is on: the floor image with its areas and their info
    /// badges, the worker's own area marked as selected. The map is built once the window has
    /// loaded.
    /// </summary>
    internal class TagLocationWindowViewModel : NotifyPropertyChanged
    {
        private TagLocationWindow _tagLocationWindow;
        private TagUserListDataObject _tagUserListDataObject;
        private ImageBrush img;
        private Canvas content;

        private double contentWidth = new double();
        private double contentHeight = new double();
        private double pageScaleX = new double();
        private double pageScaleY = new double();
        // Read by the area and badge view models when they are built.
        internal double nodeScale = new double();
        internal double areaScaleX = new double();
        internal double areaScaleY = new double();

        private SelectQuery_Postgre selectQuery_Postgre = new SelectQuery_Postgre();

        public TagLocationWindowViewModel(TagLocationWindow tagLocationWindow, TagUserListDataObject tagUserListDataObject, ImageBrush _img)
        {
            _tagLocationWindow = tagLocationWindow;
            _tagUserListDataObject = tagUserListDataObject;
            img = _img;

            // The map canvas is the first child of the Grid inside zoomAndPanControl.
            Grid contentGrid = _tagLocationWindow.zoomAndPanControl.Content as Grid;
            if (contentGrid != null && contentGrid.Children.Count > 0)
            {
                content = contentGrid.Children[0] as Canvas;
            }

            _tagLocationWindow.Loaded += TagLocationWindow_Loaded;
        }

        private void TagLocationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _tagLocationWindow.Loaded -= TagLocationWindow_Loaded;
            if (content is not null)
            {
                setMap();
            }
        }

        /// <summary>
        /// Sizes the canvas to the work area and keeps the image's aspect ratio, like the
        /// monitoring map. Area and badge positions are stored against a 1547x989 reference image.
        /// </summary>
        private void setMap()
        {
            double imgNormalWidth = 1547;
            double imgNormalHeight = 989;

            contentWidth = SystemParameters.WorkArea.Width - 373;
            contentHeight = SystemParameters.WorkArea.Height - 43;
            content.Width = contentWidth;
            content.Height = contentHeight;

            PageUserControlViewModel pageUserControlViewModel = new PageUserControlViewModel(_tagLocationWindow.zoomAndPanControl);

            if (img is not null)
            {
                pageScaleX = content.Width / img.ImageSource.Width;
                pageScaleY = content.Height / img.ImageSource.Height;

                if (img.ImageSource.Height > img.ImageSource.Width)//세로로 긴 맵.
                {
                    content.Width = img.ImageSource.Width * pageScaleY;
                    contentWidth = content.Width;
                    nodeScale = contentWidth / imgNormalWidth;
                }
                else//가로로 긴 맵.
                {
                    content.Height = img.ImageSource.Height * pageScaleX;
                    contentHeight = content.Height;
                    nodeScale = contentHeight / imgNormalHeight;
                }
            }

            areaScaleX = contentWidth / imgNormalWidth;
            areaScaleY = contentHeight / imgNormalHeight;

            _tagLocationWindow.zoomAndPanControl.DataContext = pageUserControlViewModel;
            _tagLocationWindow.zoomAndPanControl.ScaleToFit(content, contentWidth, contentHeight);
            content.Background = img;
            setNode();
        }

        /// <summary>
        /// Draws every area of the tag's floor with its info badge; the area the tag is in is
        /// drawn selected.
        /// </summary>
        private async void setNode()
        {
            List<TagAreaDataObject> tagAreaDataObjectList = await selectQuery_Postgre.GetTagAreaInfoDataListAsync(_tagUserListDataObject.floor_id, AreaLevel.Floor);

            for (int i = 0; i < tagAreaDataObjectList.Count; i++)
            {
                TagAreaUserControl tagAreaUserControl = new TagAreaUserControl();
                TagAreaUserControlViewModel tagAreaUserControlViewModel = new TagAreaUserControlViewModel(this, tagAreaUserControl, tagAreaDataObjectList[i], areaScaleX, areaScaleY);
                tagAreaUserControlViewModel.SELECTED = tagAreaDataObjectList[i].id == _tagUserListDataObject.area_id;
                tagAreaUserControl.DataContext = tagAreaUserControlViewModel;
                content.Children.Add(tagAreaUserControl);

                TagAreaInfoUserControl tagAreaInfoUserControl = new TagAreaInfoUserControl();
                TagAreaInfoUserControlViewModel tagAreaInfoUserControlViewModel = new TagAreaInfoUserControlViewModel(this, tagAreaInfoUserControl, tagAreaDataObjectList[i]);
                tagAreaInfoUserControl.DataContext = tagAreaInfoUserControlViewModel;
                content.Children.Add(tagAreaInfoUserControl);
            }
        }
    }
}
