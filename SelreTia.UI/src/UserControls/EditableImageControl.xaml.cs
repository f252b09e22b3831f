/*
 * Shows the pages of a PDF as bitmaps, lets the user zoom and pan them, draws boxes over OCR
 * results and lets the user draw ignore sections that are saved to a shared store. ImportPdf
 * renders pages off the UI thread and assigns ImageSources, whose change callback resets OCR
 * state, shows the first page and refills the page list. UpdateOcrDataEntities runs OCR once per
 * document, caches the result in OcrHtml and re-merges it with the current minXDistance; assigning
 * OcrDataEntities redraws the green boxes. OCR boxes and ignore sections share overlayCanvas and
 * are told apart by their RectangleType Tag. Each right-button release writes the canvas's ignore
 * sections into the first profile, saves it and raises IgnoreSectionsChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SelreTia.Common.Extensions;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.UI.Converter;
using SelreTia.UI.Models;
using SelreTia.UI.Models.OCR;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Collections.Generic;

namespace SelreTia.UI.UserControls
{
    public partial class EditableImageControl : UserControl
    {
        /// <summary>
        /// Static, so every instance loads from and saves to the same store; it must be set before
        /// a control is constructed, because the constructor loads from it.
        /// </summary>
        public static IIgnoreProfileStore IgnoreProfileStore { get; set; } = IgnoreProfileStores.SelreTia;

        /// <summary>
        /// Registered under the name "ImageSource" while the wrapper property is ImageSources. The
        /// callback fires only when a different list is assigned, not when the current list is
        /// changed in place.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(List<Bitmap>), typeof(EditableImageControl), new PropertyMetadata(null, OnImageSourceChanged));

        /// <summary>
        /// Assigning a new list redraws the OCR boxes; clearing the existing list does not, because
        /// no new value is set.
        /// </summary>
        public static readonly DependencyProperty OcrDataEntitiesProperty =
            DependencyProperty.Register(nameof(OcrDataEntities), typeof(List<OcrDataEntity>), typeof(EditableImageControl), new PropertyMetadata(null, OnOcrDataEntitiesChanged));

        public static readonly DependencyProperty PageSuffixTextProperty =
            DependencyProperty.Register(nameof(PageSuffixText), typeof(string), typeof(EditableImageControl));


        /// <summary>
        /// Defaults to false, so ignore sections start hidden.
        /// </summary>
        public static readonly DependencyProperty ShowIgnoreSectionsProperty =
            DependencyProperty.Register("ShowIgnoreSections", typeof(bool), typeof(EditableImageControl), new PropertyMetadata(false, OnShowIgnoreSectionsChanged));

        public event EventHandler? IgnoreSectionsChanged;

        /// <summary>
        /// Shared by panning (relative to the control) and ignore-section drawing (relative to
        /// overlayCanvas); each drag sets it afresh at its own button-down.
        /// </summary>
        private Point _startMousePos;
        private bool _isPanning;
        private bool _isDrawingIgnoreSection;
        /// <summary>
        /// Tracks the OCR boxes so DeleteAllRectangles can remove them without touching ignore
        /// sections on the same canvas.
        /// </summary>
        private List<Rectangle> _ocrRectangles = new();
        /// <summary>
        /// Replaced by the store's copy in the constructor and in ReloadIgnoreSections.
        /// </summary>
        private IgnoreProfileManager IgnoreProfileManager = new IgnoreProfileManager();


        public EditableImageControl()
        {
            InitializeComponent();

           

            // Must load before AddIgnoreSectionsFromProfile, which draws the first profile's
            // sections.
            IgnoreProfileManager= IgnoreProfileStore.Load();
            AddIgnoreSectionsFromProfile();
            scrollViewer.PreviewMouseWheel += ScrollViewer_MouseWheel;
            image.MouseLeftButtonDown += Image_MouseLeftButtonDown;
            image.MouseMove += Image_MouseMove;
            image.MouseLeftButtonUp += Image_MouseLeftButtonUp;
            image.MouseRightButtonDown += Image_MouseRightButtonDown;
            // A second MouseMove handler; both run on every move and each acts only while its own
            // flag (_isPanning or _isDrawingIgnoreSection) is set.
            image.MouseMove += Image_MouseRightMouseMove;
            image.MouseRightButtonUp += Image_MouseRightButtonUp;

            ShowIgnoreSectionsToggleButton.IsChecked = ShowIgnoreSections;
            ShowIgnoreSectionsToggleButton.Checked += ShowIgnoreSectionsToggleButton_CheckedChanged;
            ShowIgnoreSectionsToggleButton.Unchecked += ShowIgnoreSectionsToggleButton_CheckedChanged;

            OcrEntityDistanceComboBox.Items.Clear();

            // Fills the distance choices 0, 10, …, 200 (21 entries); the default 130 is one of
            // them, so it can be selected.
            for (int i = 0; i <= 200; i += 10)
            {
                OcrEntityDistanceComboBox.Items.Add(i);
            }
            OcrEntityDistanceComboBox.SelectedValue = minXDistance;
            // Always fit image on resize
            SizeChanged += (s, e) => FitToScreen();
            // Hides the sections just loaded from the profile, matching the false default of
            // ShowIgnoreSections.
            UpdateIgnoreSectionsVisibility(false);

        }


        public bool ShowIgnoreSections
        {
            get { return (bool)GetValue(ShowIgnoreSectionsProperty); }
            set { SetValue(ShowIgnoreSectionsProperty, value); }
        }

        /// <summary>
        /// Pushes the new value into the toggle button; its Checked/Unchecked handler then sets
        /// ShowIgnoreSections to the same value, which WPF does not treat as a change, so the two
        /// do not loop.
        /// </summary>
        private static void OnShowIgnoreSectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditableImageControl control)
            {
                var newValue = (bool)e.NewValue;
                control.ShowIgnoreSectionsToggleButton.IsChecked = newValue;
                control.UpdateIgnoreSectionsVisibility(newValue);
            }
        }



        /// <summary>
        /// Only rectangles tagged IgnoreSection change; OCR boxes stay visible.
        /// </summary>
        void UpdateIgnoreSectionsVisibility(bool isVisible)
        {
            foreach (UIElement child in overlayCanvas.Children)
            {
                if (child is Rectangle rect && rect.Tag is RectangleType type && type == RectangleType.IgnoreSection)
                {
                    rect.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }



        void ShowIgnoreSectionsToggleButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            ShowIgnoreSections = ShowIgnoreSectionsToggleButton.IsChecked ?? false;
        }


        public List<Bitmap> ImageSources
        {
            get { return (List<Bitmap>)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// A null new value is ignored. OcrHtml is emptied so the next UpdateOcrDataEntities runs
        /// OCR again on the new pages instead of reusing the old document's text.
        /// </summary>
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditableImageControl control
                && e.NewValue is List<Bitmap> bitmapList)
            {
                control.OcrHtml = "";
                control.OcrDataEntities?.Clear();
                control.DeleteAllRectangles();
                if (bitmapList.Count == 0)
                {
                    // An empty document clears the old page, the page list and the suffix.
                    control.image.Source = null;
                    control.UpdatePagesComboBox();
                    return;
                }

                control.SetImageSource(bitmapList[0]);
                control.UpdatePagesComboBox();
            }
        }


        public List<OcrDataEntity> OcrDataEntities
        {
            get { return (List<OcrDataEntity>)GetValue(OcrDataEntitiesProperty); }
            set { SetValue(OcrDataEntitiesProperty, value); }
        }


        /// <summary>
        /// Rebuilt on every read from the cached OcrHtml, merged with an x-distance of 0 whatever
        /// the combo box shows. An entity is dropped only if it lies wholly inside a section:
        /// entity (10,10)-(50,20) inside section (0,0)-(100,100) is dropped, but with section
        /// (0,0)-(40,100) its right edge 50 exceeds 40, so it is kept.
        /// </summary>
        public List<OcrDataEntity> OcrDataEntitiesCleaned
        {
           get
            {

                var ignoreSections = GetIgnoreSections();
                var paper = new PaperDoc(OcrHtml);
                var ocrEntitiesList = paper.MergeOcrDataEntities(minXDistance: 0, maxYDistance: 3);
                List<OcrDataEntity> ocrDataEntitiesCleaned= new List<OcrDataEntity>();
                foreach (var ocrEntity in ocrEntitiesList)
                {
                    // Check if any ignore section contains this OcrEntity
                    bool isInIgnoreSection = ignoreSections.Any(section => ocrEntity.X1 >= section.X1 && ocrEntity.Y1 >= section.Y1 && ocrEntity.X2 <= section.X2 && ocrEntity.Y2 <= section.Y2);

                    if (!isInIgnoreSection)
                    {
                        ocrDataEntitiesCleaned.Add(ocrEntity);
                    }
                }
              
                return ocrDataEntitiesCleaned;
            }
        }


        /// <summary>
        /// Horizontal merge distance passed to MergeOcrDataEntities; changed by the distance combo
        /// box.
        /// </summary>
        int minXDistance = 130;
        /// <summary>
        /// Cache of the OCR output; empty means OCR has not run for the current pages.
        /// </summary>
        public string OcrHtml = "";
        public string PageSuffixText
        {
            get { return (string)GetValue(PageSuffixTextProperty); }
            set { SetValue(PageSuffixTextProperty, value); }
        }


        public Task ImportPdf(string pdfPath)
            => ImportPdf(pdfPath, static () => true);

        /// <summary>
        /// Renders at 300 dpi on the thread pool. If isStillWanted returns false after rendering,
        /// for example because a later import superseded this one, the new bitmaps are disposed and
        /// nothing is shown.
        /// </summary>
        public async Task<bool> ImportPdf(string pdfPath, Func<bool> isStillWanted)
        {
            var bitmapList = await Task.Run(() =>
                PdfToBitmapConverter.GetImages(pdfPath, dpi: 300));

            if (!isStillWanted())
            {
                bitmapList.ForEach(image => image.Dispose());
                return false;
            }

            // The old bitmaps are disposed only after the new list is assigned, and never when
            // they are the same list object. The displayed page stays valid because
            // ConvertBitmapToBitmapImage copies pixels with OnLoad caching.
            var previousBitmaps = ImageSources;
            ImageSources = bitmapList;

            if (previousBitmaps is not null
                && !ReferenceEquals(previousBitmaps, bitmapList))
            {
                previousBitmaps.ForEach(image => image.Dispose());
            }

            return true;
        }
        /// <summary>
        /// OCR runs synchronously only when no cached text exists; otherwise the cache is re-merged
        /// with the current minXDistance, which is how a distance change takes effect cheaply. The
        /// wait cursor goes on whichever control fits that path, and both are reset at the end.
        /// </summary>
        public void UpdateOcrDataEntities()
        {


            if (OcrHtml == null || OcrHtml=="")
            {
                CalcOcrButton.Cursor = System.Windows.Input.Cursors.Wait;
                OcrHtml = BitmapToOcrTextConverter.PerformOcr(ImageSources, 1);
            }
            else
            {
                OcrEntityDistanceComboBox.Cursor = System.Windows.Input.Cursors.Wait;


            }
            var paper = new PaperDoc(OcrHtml);
            OcrDataEntities = paper.MergeOcrDataEntities(minXDistance: minXDistance, maxYDistance: 3);
            CalcOcrButton.Cursor = System.Windows.Input.Cursors.Arrow;
            OcrEntityDistanceComboBox.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        public  void CalcList()
        {
          
        }


        /// <summary>
        /// Each entity becomes a box at (X1, Y1) sized from its corners: X1=100, X2=160 gives width
        /// 60.
        /// </summary>
        private static void OnOcrDataEntitiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditableImageControl control)
            {
                if (e.NewValue is List<OcrDataEntity> ocrDataEntities)
                {
                    control.DeleteAllRectangles();
                    foreach (var entity in ocrDataEntities)
                    {
                        control.AddRectangle(entity.X1, entity.Y1, entity.X2 - entity.X1, entity.Y2 - entity.Y1, entity.Text);
                    }
                }
            }
        }

        /// <summary>
        /// The image element takes the bitmap's pixel size so FitToScreen can compute its scale
        /// from the page dimensions.
        /// </summary>
        private void SetImageSource(Bitmap bitmap)
        {
            image.Source = ConvertBitmapToBitmapImage(bitmap);
            image.Width = bitmap.Width;
            image.Height = bitmap.Height;
            FitToScreen();
        }

        /// <summary>
        /// Encodes to PNG in memory; OnLoad makes EndInit decode the whole stream at once, so the
        /// using block can dispose the stream and the source bitmap can be disposed later.
        /// </summary>
        private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                memory.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Zooms around the cursor: finds the unscaled image point under the mouse, then picks a
        /// translation that keeps it there. Mouse X=200, translate 50, scale 0.5 gives image x 300;
        /// zooming in makes scale 0.55 and translate 200 − 300·0.55 = 35. In then out gives 0.99,
        /// not the original scale, and the scale has no bounds.
        /// </summary>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (image.Source == null)
                return;

            Point mousePos = e.GetPosition(scrollViewer);
            double imageLocationX = (mousePos.X - translateTransform.X) / scaleTransform.ScaleX;
            double imageLocationY = (mousePos.Y - translateTransform.Y) / scaleTransform.ScaleY;
            double zoom = e.Delta > 0 ? 1.1 : 0.9;
            double newScale = scaleTransform.ScaleX * zoom;

            translateTransform.X = mousePos.X - imageLocationX * newScale;
            translateTransform.Y = mousePos.Y - imageLocationY * newScale;
            scaleTransform.ScaleX = newScale;
            scaleTransform.ScaleY = newScale;
        }

        /// <summary>
        /// Left drag pans; capturing the mouse keeps move events coming when the pointer leaves the
        /// image.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isPanning = true;
            _startMousePos = e.GetPosition(this);
            Mouse.Capture(image);
        }

        /// <summary>
        /// Positions are taken relative to the untransformed control, so the image moves exactly as
        /// far as the pointer on screen; the start point is reset on each move so deltas do not add
        /// up twice.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isPanning)
            {
                Point currentPos = e.GetPosition(this);
                double deltaX = currentPos.X - _startMousePos.X;
                double deltaY = currentPos.Y - _startMousePos.Y;
                translateTransform.X += deltaX;
                translateTransform.Y += deltaY;
                _startMousePos = currentPos;
            }
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isPanning = false;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Right drag draws a section only while sections are shown. Hit testing on the overlay is
        /// off until release so the canvas does not take the mouse events the drag depends on; the
        /// section starts at 10×10.
        /// </summary>
        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
           
            if (!ShowIgnoreSections)
                return;

            _isDrawingIgnoreSection = true;
            _startMousePos = e.GetPosition(overlayCanvas);
            overlayCanvas.IsHitTestVisible = false;
            AddIgnoreSection(_startMousePos.X, _startMousePos.Y, 10, 10);
        }


        /// <summary>
        /// The update handler saves the profile whenever this section is changed.
        /// </summary>
        void AddIgnoreSection(double x, double y, double width, double height)
        {
            var rectangle = new DragResizableRectangle(overlayCanvas, x, y, width, height, Colors.Red);
            rectangle.RectangeUpdate += IgnoreSection_RectangeUpdate;
        }

        void IgnoreSection_RectangeUpdate()
        {
            UpdateIgnoreProfileManager();
        }

        /// <summary>
        /// Returns the sections in canvas order; OCR boxes are skipped by their tag.
        /// </summary>
        public List<RectangleDimension> GetIgnoreSections()
        {
            List<RectangleDimension> ignoreSections = new();

            foreach (var child in overlayCanvas.Children)
            {
                if (child is Rectangle rect && rect.Tag is RectangleType type)
                {
                    if (type == RectangleType.IgnoreSection)
                    {
                        ignoreSections.Add(rect.GetRectangleDimension());
                    }
                }
            }

            return ignoreSections;
        }

        /// <summary>
        /// Replaces the first profile's sections wholesale with what is on the canvas, then saves
        /// the whole manager. AddIgnoreSectionsFromProfile ensures at least one profile exists
        /// before this runs.
        /// </summary>
        private void UpdateIgnoreProfileManager()
        {
            var ignoreSections = GetIgnoreSections();
            IgnoreProfileManager.IgnoreProfileList[0].IgnoreSections = ignoreSections;
            IgnoreProfileStore.Save(IgnoreProfileManager);
            IgnoreSectionsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the current sections (and any untagged rectangles), reloads from the store and
        /// redraws, reapplying the current visibility to the new rectangles.
        /// </summary>
        public void ReloadIgnoreSections()
        {
            // Remove existing ignore-section rectangles from the overlay canvas
            var rects = overlayCanvas.Children
                .OfType<Rectangle>()
                .Where(r => r.Tag == null || (r.Tag is RectangleType type && type == RectangleType.IgnoreSection))
                .ToList();

            foreach (var r in rects)
                overlayCanvas.Children.Remove(r);

            // Reload profile from the store and add its ignore sections
            IgnoreProfileManager = IgnoreProfileStore.Load();
            AddIgnoreSectionsFromProfile();
            UpdateIgnoreSectionsVisibility(ShowIgnoreSections);
            IgnoreSectionsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void AddIgnoreSectionsFromProfile()
        {
            // A missing or empty manager is replaced by a newly created one, so index 0 below
            // exists.
            if (IgnoreProfileManager == null || IgnoreProfileManager.IgnoreProfileList.Count == 0)
            {
                IgnoreProfileManager= IgnoreProfileManager.Create();
            }


            // Only the first profile is drawn; stored corners become size as in X2 − X1.
            foreach (var ignoreSection in IgnoreProfileManager.IgnoreProfileList[0].IgnoreSections)
            {
                var rectangle= new DragResizableRectangle(overlayCanvas, ignoreSection.X1, ignoreSection.Y1, ignoreSection.X2-ignoreSection.X1, ignoreSection.Y2 - ignoreSection.Y1, Colors.Red);

                rectangle.RectangeUpdate += IgnoreSection_RectangeUpdate;

            }

        }

        /// <summary>
        /// Treats the canvas's last child as the section being drawn. Min and Abs let the drag go
        /// in any direction: start (100,100), pointer (60,140) gives x 60, y 100, width 40, height
        /// 40.
        /// </summary>
        private void Image_MouseRightMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDrawingIgnoreSection || overlayCanvas.Children.Count == 0)
                return;

            Point current = e.GetPosition(overlayCanvas);
            double x = Math.Min(_startMousePos.X, current.X);
            double y = Math.Min(_startMousePos.Y, current.Y);
            double width = Math.Abs(_startMousePos.X - current.X);
            double height = Math.Abs(_startMousePos.Y - current.Y);

            if (overlayCanvas.Children.Count > 0)
            {
                (overlayCanvas.Children[overlayCanvas.Children.Count - 1] as Rectangle).UpdateSize(x, y, width, height);
            }
        }

        /// <summary>
        /// A translucent green box tagged OcrEntity; clicking it copies the entity's text to the
        /// clipboard. Without both width and height no size is set.
        /// </summary>
        void AddRectangle(double x, double y, double? width = null, double? height = null,  string text = "")
        {
            var rgbColor = Colors.LightGreen;

            var opacity = 0.3;
            Rectangle rect = new Rectangle
            {
                Fill = new SolidColorBrush(rgbColor) { Opacity = opacity },
                Stroke = new SolidColorBrush(rgbColor),
                StrokeThickness = 1,
                Cursor = Cursors.Hand,
                Tag = RectangleType.OcrEntity,
                ToolTip = new ToolTip() { Content = text }
            };

            Canvas.SetLeft(rect, x);
            Canvas.SetTop(rect, y);

            overlayCanvas.Children.Add(rect);
            _ocrRectangles.Add(rect);
            rect.MouseLeftButtonDown += (s, args) =>
            {
                System.Windows.Clipboard.SetText(text);
            };

            if (width == null || height == null)
                return;
           rect.Width = width.Value;
            rect.Height = height.Value;
        }
        /// <summary>
        /// Removes tracked OCR boxes from the canvas and keeps any other tracked rectangles in the
        /// rebuilt list.
        /// </summary>
        private void DeleteAllRectangles()
        {
            var updatedRectangles = new List<Rectangle>();

            foreach (var rect in _ocrRectangles)
            {
                if (rect != null && rect.Tag is RectangleType rt)
                {
                    if (rt == RectangleType.OcrEntity)
                    {
                        rect.MouseLeftButtonDown -= Rectangle_MouseDoubleClick;

                        overlayCanvas.Children.Remove(rect);
                    }
                    else
                    {
                        updatedRectangles.Add(rect);
                    }
                }
            }

            _ocrRectangles = updatedRectangles;
        }

        /// <summary>
        /// Runs on every right release, even when no section was being drawn, so the current
        /// sections are saved again and IgnoreSectionsChanged is raised each time.
        /// </summary>
        private void Image_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            overlayCanvas.IsHitTestVisible = true;
            _isDrawingIgnoreSection = false;
          
         UpdateIgnoreProfileManager();
        }

        /// <summary>
        /// Removes the clicked rectangle from both the canvas and the tracking list.
        /// </summary>
        private void Rectangle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle rect)
            {
                overlayCanvas.Children.Remove(rect);
                _ocrRectangles.Remove(rect);
            }
        }

        /// <summary>
        /// Skipped before layout (zero actual size) or when no page is shown; the SizeChanged hook
        /// reruns it. A 2480×3508 page in a 1240×877 view gives scales 0.5 and 0.25, so 0.25 is
        /// used and the page is centred horizontally with X = (1240 − 620)/2 = 310.
        /// </summary>
        public void FitToScreen()
        {
            if (image.Source == null || scrollViewer.ActualWidth == 0 || scrollViewer.ActualHeight == 0)
                return;
            double scaleX = scrollViewer.ActualWidth / image.Width;
            double scaleY = scrollViewer.ActualHeight / image.Height;
            double scale = Math.Min(scaleX, scaleY);

            scaleTransform.ScaleX = scale;
            scaleTransform.ScaleY = scale;
            translateTransform.X = (scrollViewer.ActualWidth - (image.Width * scale)) / 2;
            translateTransform.Y = (scrollViewer.ActualHeight - (image.Height * scale)) / 2;
        }

        private void ShowAll_OnClick(object sender, RoutedEventArgs e)
        {
            FitToScreen();
        }


        /// <summary>
        /// Items are 1-based page numbers, so page i is shown from index i − 1; out-of-range values
        /// are ignored.
        /// </summary>
        private void PagesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PagesComboBox.SelectedItem is int i)
            {
                if (i > 0 && i <= ImageSources.Count)
                {
                    SetImageSource(ImageSources[i - 1]);
                }
            }
        }

        /// <summary>
        /// Changing the distance re-merges the cached OCR text, or runs OCR first if none is
        /// cached.
        /// </summary>
        private void OcrEntityDistanceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OcrEntityDistanceComboBox.SelectedValue is int distance)
            {
                minXDistance = distance;
                UpdateOcrDataEntities();
            }

        }
        /// <summary>
        /// The suffix reads "/N" for N pages and "/0" when there are none.
        /// </summary>
        private void UpdatePagesComboBox()
        {
            PagesComboBox.Items.Clear();
            if (ImageSources == null || ImageSources.Count == 0)
            {
                PageSuffixText = "/0";
                return;
            }

            for (int i = 1; i <= ImageSources.Count; i++)
            {
                PagesComboBox.Items.Add(i);
            }
            PagesComboBox.SelectedIndex = 0;
            PageSuffixText = $"/{ImageSources.Count}";
        }

        /// <summary>
        /// OCR runs on the UI thread; the button is disabled only for the duration of that
        /// synchronous call.
        /// </summary>
        private void CalcOcr_OnClick(object sender, RoutedEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            CalcOcrButton.IsEnabled = false;
            UpdateOcrDataEntities();
            CalcOcrButton.IsEnabled = true;
            Cursor = System.Windows.Input.Cursors.Arrow;


        }
    }
}
