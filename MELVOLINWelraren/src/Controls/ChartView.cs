/*
 * Draws a time chart of the shown Data records: readings marked before a meal, after a meal or
 * neither, in mg/dL or mmol/L, plus step counts on a second scale at the right. DisplayDate,
 * SelectedDay and SelectedViewMode set the DisplayStartDate to DisplayEndDate window through
 * OnPropertyChanged. Once the control is loaded, InitializeData groups the records in that window
 * into time buckets one-fiftieth of its length wide and sets the axis ranges, or ResetData clears
 * them. OnRender draws the frame, grid, labels, target band and series from that state and
 * rebuilds the point dictionaries that OnMouseMove hit-tests to place the crosshair, date label
 * and tooltip. With CanSelectRange, a left-button drag shows a band and raises SelectDateRange on
 * release; the mouse wheel runs the previous- or next-month command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MELVOLIN.Welraren.Engine;
using MELVOLIN.Welraren.Extensions;
using System.Globalization;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// The mouse handlers position and show the template elements named PART_ToolTip, PART_OverDate
    /// and PART_Range, and the look comes from the default style keyed on this type.
    /// </summary>
    public class ChartView : Control
    {
        /// <summary>
        /// _scopeBrush and _scopePen color the target band and the crosshair; the six tiled brushes
        /// below are built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly Brush _scopeBrush;
        private static readonly Pen _scopePen;
        private static readonly Brush _smallGridBrush;
        private static readonly Brush _largeGridBrush;
        private static readonly Brush _yAxisSmallTickBrush;
        private static readonly Brush _yAxisLargeTickBrush;
        private static readonly Brush _xAxisSmallTickBrush;
        private static readonly Brush _xAxisLargeTickBrush;
        /// <summary>
        /// Fills the left, right and bottom strips that hold the axis ticks and labels.
        /// </summary>
        private static readonly Brush _axisBackgroundBrush = new SolidColorBrush(Color.FromRgb(245, 245, 245));

        /// <summary>
        /// Changes to DisplayDate, SelectedDay and SelectedViewMode are handled in
        /// OnPropertyChanged rather than in property callbacks.
        /// </summary>
        public static readonly DependencyProperty DisplayDateProperty = DependencyProperty.Register("DisplayDate", typeof(DateTime), typeof(ChartView), new PropertyMetadata(default(DateTime)));
        /// <summary>
        /// DateTime.Now in these defaults is read once, when the static fields are initialized, not
        /// per instance.
        /// </summary>
        public static readonly DependencyProperty DisplayStartDateProperty = DependencyProperty.Register("DisplayStartDate", typeof(DateTime), typeof(ChartView), new PropertyMetadata(DateTime.Now));
        public static readonly DependencyProperty DisplayEndDateProperty = DependencyProperty.Register("DisplayEndDate", typeof(DateTime), typeof(ChartView), new PropertyMetadata(DateTime.Now));
        /// <summary>
        /// The four show flags only trigger a redraw; a hidden series keeps its grouped data but
        /// gets no hit points in OnRender.
        /// </summary>
        public static readonly DependencyProperty IsBeforeMealShowProperty = DependencyProperty.Register("IsBeforeMealShow", typeof(bool), typeof(ChartView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsAfterMealShowProperty = DependencyProperty.Register("IsAfterMealShow", typeof(bool), typeof(ChartView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsStepShowProperty = DependencyProperty.Register("IsStepShow", typeof(bool), typeof(ChartView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty IsNoMarkedDataShowProperty = DependencyProperty.Register("IsNoMarkedDataShow", typeof(bool), typeof(ChartView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// OverDateString and OverValues are written by OnMouseMove for the template to display
        /// next to the cursor.
        /// </summary>
        public static readonly DependencyProperty OverDateStringProperty = DependencyProperty.Register("OverDateString", typeof(string), typeof(ChartView), new PropertyMetadata(null));
        public static readonly DependencyProperty OverValuesProperty = DependencyProperty.Register("OverValues", typeof(IEnumerable<double>), typeof(ChartView), new PropertyMetadata(null));
        /// <summary>
        /// Input records; changing the collection reference reloads the chart, but changes inside
        /// an existing collection are not observed here.
        /// </summary>
        public static readonly DependencyProperty DatasProperty = DependencyProperty.Register("Datas", typeof(IEnumerable<Data>), typeof(ChartView), new PropertyMetadata(null));
        /// <summary>
        /// Rebuilt as the list 1 to days-in-month each time DisplayDate changes.
        /// </summary>
        public static readonly DependencyProperty DaysProperty = DependencyProperty.Register("Days", typeof(IEnumerable<int>), typeof(ChartView), new PropertyMetadata(null));
        /// <summary>
        /// Day of DisplayDate's month whose midnight ends the display window.
        /// </summary>
        public static readonly DependencyProperty SelectedDayProperty = DependencyProperty.Register("SelectedDay", typeof(int), typeof(ChartView), new PropertyMetadata(1));
        /// <summary>
        /// Read as a ChartViewMode to pick the window length; values not matched in
        /// OnUpdateDisplayDateRange give one month.
        /// </summary>
        public static readonly DependencyProperty SelectedViewModeProperty = DependencyProperty.Register("SelectedViewMode", typeof(int), typeof(ChartView), new PropertyMetadata(3));
        public static readonly DependencyProperty CanSelectRangeProperty = DependencyProperty.Register("CanSelectRange", typeof(bool), typeof(ChartView), new PropertyMetadata(false));

        public DateTime DisplayDate
        {
            get { return (DateTime)GetValue(DisplayDateProperty); }
            set { SetValue(DisplayDateProperty, value); }
        }
        public DateTime DisplayStartDate
        {
            get { return (DateTime)GetValue(DisplayStartDateProperty); }
            set { SetValue(DisplayStartDateProperty, value); }
        }
        public DateTime DisplayEndDate
        {
            get { return (DateTime)GetValue(DisplayEndDateProperty); }
            set { SetValue(DisplayEndDateProperty, value); }
        }
        public bool IsBeforeMealShow
        {
            get { return (bool)GetValue(IsBeforeMealShowProperty); }
            set { SetValue(IsBeforeMealShowProperty, value); }
        }
        public bool IsAfterMealShow
        {
            get { return (bool)GetValue(IsAfterMealShowProperty); }
            set { SetValue(IsAfterMealShowProperty, value); }
        }
        public bool IsStepShow
        {
            get { return (bool)GetValue(IsStepShowProperty); }
            set { SetValue(IsStepShowProperty, value); }
        }
        public bool IsNoMarkedDataShow
        {
            get { return (bool)GetValue(IsNoMarkedDataShowProperty); }
            set { SetValue(IsNoMarkedDataShowProperty, value); }
        }
        public string OverDateString
        {
            get { return (string)GetValue(OverDateStringProperty); }
            set { SetValue(OverDateStringProperty, value); }
        }
        public IEnumerable<double> OverValues
        {
            get { return (IEnumerable<double>)GetValue(OverValuesProperty); }
            set { SetValue(OverValuesProperty, value); }
        }
        public IEnumerable<Data> Datas
        {
            get { return (IEnumerable<Data>)GetValue(DatasProperty); }
            set { SetValue(DatasProperty, value); }
        }
        public IEnumerable<int> Days
        {
            get { return (IEnumerable<int>)GetValue(DaysProperty); }
            set { SetValue(DaysProperty, value); }
        }
        public int SelectedDay
        {
            get { return (int)GetValue(SelectedDayProperty); }
            set { SetValue(SelectedDayProperty, value); }
        }
        public int SelectedViewMode
        {
            get { return (int)GetValue(SelectedViewModeProperty); }
            set { SetValue(SelectedViewModeProperty, value); }
        }
        public bool CanSelectRange
        {
            get { return (bool)GetValue(CanSelectRangeProperty); }
            set { SetValue(CanSelectRangeProperty, value); }
        }

        /// <summary>
        /// A plain cast with no range check, so any int passes through.
        /// </summary>
        public ChartViewMode ViewMode
        {
            get { return (ChartViewMode)SelectedViewMode; }
        }

        /// <summary>
        /// Template parts, null until OnApplyTemplate runs.
        /// </summary>
        private FrameworkElement PART_OverDate;
        private FrameworkElement PART_Range;
        private FrameworkElement PART_ToolTip;
        /// <summary>
        /// Grouped series built by InitializeData, ordered by time; each is null after ResetData.
        /// </summary>
        private List<Data> _afterMeals;
        /// <summary>
        /// Maps each drawn point, in the flipped plot coordinates of OnRender, to its grouped Data;
        /// rebuilt on every render.
        /// </summary>
        private Dictionary<Point, Data> _afterMealsPoint;
        private List<Data> _beforeMeals;
        private Dictionary<Point, Data> _beforeMealsPoint;
        private List<Data> _notMarkedData;
        private Dictionary<Point, Data> _notMarkedDataPoint;
        /// <summary>
        /// Control X where the range drag started.
        /// </summary>
        private double _downOffset;
        /// <summary>
        /// True while OnUpdateDisplayDateRange sets the start and end dates, so those intermediate
        /// changes do not reload the data.
        /// </summary>
        private bool _isUpdatingDisplayDateRange;
        /// <summary>
        /// The four axis ranges: 0 to 100 after ResetData, otherwise padded from the data in
        /// InitializeData.
        /// </summary>
        private double _maxStep;
        private double _maxValue;
        private double _minStep;
        private double _minValue;
        private List<Data> _steps;
        private Dictionary<Point, Data> _stepsPoint;

        /// <summary>
        /// Plot rectangle inside the control: 60 px axis strips left and right, 50 px label strip
        /// at the bottom.
        /// </summary>
        private Rect DataArea { get { return new Rect(60, 0, Math.Max(0, ActualWidth - 120), Math.Max(0, ActualHeight - 50)); } }

        /// <summary>
        /// Raised on mouse-up with the dates under the left and right edges of the dragged band.
        /// </summary>
        public event SelectDateRangeHandler SelectDateRange;

        static ChartView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChartView), new FrameworkPropertyMetadata(typeof(ChartView)));

            // Each tile draws its left and bottom edges, so a 10 px tile yields a 10 px grid; the
            // next brush does the same at 50 px. Freezing lets the brushes be shared across
            // instances and threads.
            var grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(246, 247, 248)), 1.0), Geometry.Parse("M0,0 L0,10 10,10"));
            grid.Freeze();
            _smallGridBrush = new DrawingBrush(grid) { ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 10, 10), TileMode = TileMode.Tile };
            _smallGridBrush.Freeze();

            grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(223, 223, 223)), 1.0), Geometry.Parse("M0,0 L0,50 50,50"));
            grid.Freeze();
            _largeGridBrush = new DrawingBrush(grid) { ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 50, 50), TileMode = TileMode.Tile };
            _largeGridBrush.Freeze();

            // The absolute Viewbox pins the tile to a 10 by 10 square so the tick line stays at
            // the tile's bottom instead of the brush stretching the line's own bounds over the
            // tile.
            grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(165, 182, 199)), 1.0), Geometry.Parse("M0,10 L10,10"));
            grid.Freeze();
            _yAxisSmallTickBrush = new DrawingBrush(grid) { Viewbox = new Rect(0, 0, 10, 10), ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 10, 10), TileMode = TileMode.Tile };
            _yAxisSmallTickBrush.Freeze();

            // Same layout as the small tick at 50 px, darker, for the long ticks.
            grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(120, 140, 161)), 1.0), Geometry.Parse("M0,50 L50,50"));
            grid.Freeze();
            _yAxisLargeTickBrush = new DrawingBrush(grid) { Viewbox = new Rect(0, 0, 50, 50), ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 50, 50), TileMode = TileMode.Tile };
            _yAxisLargeTickBrush.Freeze();

            // X-axis ticks are vertical lines at the right edge of each tile.
            grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(165, 182, 199)), 1.0), Geometry.Parse("M10,0 L10,10"));
            grid.Freeze();
            _xAxisSmallTickBrush = new DrawingBrush(grid) { Viewbox = new Rect(0, 0, 10, 10), ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 10, 10), TileMode = TileMode.Tile };
            _xAxisSmallTickBrush.Freeze();

            grid = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromRgb(120, 140, 161)), 1.0), Geometry.Parse("M50,0 L50,50"));
            grid.Freeze();
            _xAxisLargeTickBrush = new DrawingBrush(grid) { Viewbox = new Rect(0, 0, 50, 50), ViewboxUnits = BrushMappingMode.Absolute, ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, 50, 50), TileMode = TileMode.Tile };
            _xAxisLargeTickBrush.Freeze();

            _scopeBrush = new SolidColorBrush(Color.FromRgb(165, 182, 199));
            _scopePen = new Pen(_scopeBrush, 1);
            _scopePen.Freeze();
        }
        public ChartView()
        {
            // Triggers OnPropertyChanged, which fills Days and computes the window; no data is
            // grouped yet because OnUpdateDatas returns until IsLoaded.
            DisplayDate = DateTime.Now;
            InitializeCrossHairVisual();
            Loaded += ChartView_Loaded;
        }

        /// <summary>
        /// First point at which the records are grouped.
        /// </summary>
        private void ChartView_Loaded(object sender, RoutedEventArgs e)
        {
            OnUpdateDatas();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Looked up again whenever the template is applied; a missing part leaves the field
            // null.
            PART_ToolTip = GetTemplateChild("PART_ToolTip") as FrameworkElement;
            PART_OverDate = GetTemplateChild("PART_OverDate") as FrameworkElement;
            PART_Range = GetTemplateChild("PART_Range") as FrameworkElement;
        }

        DrawingGroup crossHairVisual;

        /// <summary>
        /// Two 10000 px lines crossing at the origin; OnMouseMove moves them with a transform and
        /// the clip in OnRender trims them to the control.
        /// </summary>
        private void InitializeCrossHairVisual()
        {
            crossHairVisual = new DrawingGroup();
            using (var dc = crossHairVisual.Open())
            {
                dc.DrawLine(_scopePen, new Point(-5000.0, 0.0), new Point(5000.0, 0.0));
                dc.DrawLine(_scopePen, new Point(0.0, -5000.0), new Point(0.0, 5000.0));
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CanSelectRange)
            {
                var start = e.GetPosition(this);
                // Capture keeps move and up events coming while the pointer is outside the
                // control.
                CaptureMouse();
                _downOffset = start.X;
                // Start equals current here, so this collapses any previous band.
                UpdateRange(_downOffset, _downOffset);
            }
        }

        /// <summary>
        /// Clamps both edges to the plot's horizontal span, then places the band at the smaller X
        /// with the gap as width, in either drag direction. Example: Left 60, start 200, current
        /// 150 gives a band at 150, 50 px wide; start 30 would clamp to 60. Edges closer than 1 px
        /// collapse it.
        /// </summary>
        protected void UpdateRange(double start, double current)
        {
            start = Math.Min(DataArea.Right, Math.Max(start, DataArea.Left));
            current = Math.Min(DataArea.Right, Math.Max(current, DataArea.Left));

            if (Math.Abs(start - current) < 1)
            {
                PART_Range.Visibility = Visibility.Collapsed;
            }
            else
            {
                PART_Range.Visibility = Visibility.Visible;

                if (start < current)
                {
                    PART_Range.RenderTransform = new TranslateTransform(start, 0);
                    PART_Range.Width = current - start;
                }
                else
                {
                    PART_Range.RenderTransform = new TranslateTransform(current, 0);
                    PART_Range.Width = start - current;
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (CanSelectRange && IsMouseCaptured)
            {
                ReleaseMouseCapture();
                // The band's left edge lives in its RenderTransform, set by UpdateRange.
                var translate = PART_Range.RenderTransform as TranslateTransform;

                // A click collapses the band and leaves its last size, so only a shown band is raised.
                if (PART_Range.Visibility == Visibility.Visible && translate != null && !double.IsNaN(PART_Range.Width))
                {
                    var start = GetDateTimeFromOffset(translate.X);
                    var end = GetDateTimeFromOffset(translate.X + PART_Range.Width);

                    if (SelectDateRange != null)
                        SelectDateRange(start, end);
                }
                // Both arguments clamp to DataArea.Left, so the gap is zero and the band
                // collapses.
                UpdateRange(0, 0);
            }
        }

        /// <summary>
        /// Linear inverse of GetXFromDate. Example: Left 60, width 400, a 7-day window and offset
        /// 260 give fraction 0.5, so start plus 3.5 days.
        /// </summary>
        protected DateTime GetDateTimeFromOffset(double offset)
        {
            return DisplayStartDate.Add(TimeSpan.FromSeconds((DisplayEndDate - DisplayStartDate).TotalSeconds * ((offset - DataArea.Left) / DataArea.Width)));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Update the cross hair.
            base.OnMouseMove(e);
            var mousePos = e.GetPosition(this);
            // Truncates to whole pixels and adds 0.5 so the 1 px crosshair lines fall on pixel
            // centres.
            mousePos = new Point((int)mousePos.X + 0.5, (int)mousePos.Y + 0.5);

            if (CanSelectRange && IsMouseCaptured)
            {
                // UpdateRange clamps both edges to the plot as well.
                UpdateRange(_downOffset, Math.Min(DataArea.Right, mousePos.X));
            }

            Rect dataArea = DataArea;
            // Same flip as OnRender, which maps y to Height minus y; it turns the stored points
            // back into control coordinates. Example: Height 380, stored y 100 gives screen y 280.
            var hitTransform = new ScaleTransform(1, -1) { CenterY = dataArea.Height / 2.0 };
            Point crossHairPoint;
            Data foundData;
            var pointIsStep = false;
            // Series are tried in this order and the first hit wins, so an after-meal point hides
            // a step point at the same spot.
            if (HitTest(mousePos, hitTransform, _afterMealsPoint, out foundData, out crossHairPoint))
            { }
            else if (HitTest(mousePos, hitTransform, _beforeMealsPoint, out foundData, out crossHairPoint))
            { }
            else if (HitTest(mousePos, hitTransform, _stepsPoint, out foundData, out crossHairPoint))
            {
                pointIsStep = true;
            }
            else if (HitTest(mousePos, hitTransform, _notMarkedDataPoint, out foundData, out crossHairPoint))
            { }
            else
            {
                // No hit: the crosshair follows the snapped pointer.
                crossHairPoint = new Point(mousePos.X, mousePos.Y);
            }
            // Clamping keeps the crosshair and the date readout inside the plot even when the
            // pointer is over an axis strip.
            crossHairPoint.X = Math.Min(Math.Max(crossHairPoint.X, dataArea.Left), dataArea.Right);
            crossHairPoint.Y = Math.Min(Math.Max(crossHairPoint.Y, dataArea.Top), dataArea.Bottom);
            crossHairVisual.Transform = new TranslateTransform(crossHairPoint.X, crossHairPoint.Y);

            OverDateString = GetDateTimeFromOffset(crossHairPoint.X).ToShortDateString();
            Canvas.SetLeft(PART_OverDate, mousePos.X);
            Canvas.SetTop(PART_OverDate, mousePos.Y);

            // foundData is null when nothing was hit; grouped Data from InitializeData carries its
            // records as SubItems.
            if (foundData != null && foundData.SubItems != null)
            {
                PART_ToolTip.Visibility = Visibility.Visible;
                Canvas.SetLeft(PART_ToolTip, mousePos.X);
                Canvas.SetTop(PART_ToolTip, mousePos.Y);

                var isMg = WelrarenViewModel.GetIsMgUnit(this);
                // Lists each record of the bucket, not the bucket average: step counts for the
                // step series, unit-converted readings otherwise.
                OverValues = pointIsStep ? foundData.SubItems.Select(d => (double)d.Step) : foundData.SubItems.Select(d => d.GetUnitValue(isMg));
            }
            else
            {
                PART_ToolTip.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Tests a 10 by 10 box centred on each stored point, flipped into control space, against
        /// the pointer; on a hit it returns the point's snapped, flipped position for the
        /// crosshair.
        /// </summary>
        private bool HitTest(Point point, Transform hitTransform, Dictionary<Point, Data> points, out Data result, out Point crossHairTransform)
        {
            if (points != null)
            {
                foreach (var pData in points)
                {
                    var hitRect = hitTransform.TransformBounds(new Rect(pData.Key.X - 5, pData.Key.Y - 5, 10, 10));
                    if (hitRect.Contains(point))
                    {
                        point = hitTransform.Transform(new Point((int)pData.Key.X + 0.5, (int)pData.Key.Y + 0.5));
                        crossHairTransform = new Point(point.X, point.Y);
                        result = pData.Value;
                        return true;
                    }
                }
            }
            crossHairTransform = default(Point);
            result = null;
            return false;
        }

        /// <summary>
        /// Before Loaded it does nothing; the Loaded handler makes the first call.
        /// </summary>
        private void OnUpdateDatas()
        {
            if (!this.IsLoaded) return;
            if (Datas == null)
            {
                ResetData();
            }
            else
            {
                InitializeData();
            }
        }

        private void OnUpdateDisplayDateRange()
        {
            var displayDate = DisplayDate;
            // Skips the default DateTime, whose year is 1, which is DisplayDate's metadata
            // default.
            if (displayDate.Year < 1900) return;
            _isUpdatingDisplayDateRange = true;

            // Midnight at the start of SelectedDay; new DateTime throws if SelectedDay exceeds the
            // month's length.
            DisplayEndDate = new DateTime(DisplayDate.Year, DisplayDate.Month, SelectedDay);
            switch ((ChartViewMode)SelectedViewMode)
            {
                case ChartViewMode.Day:
                    // The end is already midnight, so each case gives a start at midnight.
                    DisplayStartDate = DisplayEndDate.AddDays(-1).Date;
                    break;

                case ChartViewMode.Week:
                    DisplayStartDate = DisplayEndDate.AddDays(-7).Date;
                    break;

                case ChartViewMode.TwoWeek:
                    DisplayStartDate = DisplayEndDate.AddDays(-14).Date;
                    break;

                case ChartViewMode.Month:
                    // AddMonths clamps to the last day of a shorter month, so day 31 going back
                    // into a 30-day month lands on day 30.
                    DisplayStartDate = DisplayEndDate.AddMonths(-1).Date;
                    break;

                case ChartViewMode.TwoMonth:
                    DisplayStartDate = DisplayEndDate.AddMonths(-2).Date;
                    break;

                case ChartViewMode.ThreeMonth:
                    DisplayStartDate = DisplayEndDate.AddMonths(-3).Date;
                    break;

                case ChartViewMode.Year:
                    DisplayStartDate = DisplayEndDate.AddYears(-1).Date;
                    break;

                default:
                    DisplayStartDate = DisplayEndDate.AddMonths(-1).Date;
                    break;
            }

            // Cleared before the single reload, which then sees the final start and end together.
            _isUpdatingDisplayDateRange = false;
            OnUpdateDatas();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // The target band limits affect only drawing, not the grouped data.
            if (e.Property == WelrarenViewModel.MaximumProperty || e.Property == WelrarenViewModel.MinimumProperty)
            {
                InvalidateVisual();
            }

            else if (e.Property == DisplayDateProperty)
            {
                // Days is refreshed before SelectedDay is clamped.
                Days = Enumerable.Range(1, DateTime.DaysInMonth(DisplayDate.Year, DisplayDate.Month)).ToList();
                // Keeps SelectedDay valid when the month shrinks, e.g. 31 becomes 30, before new
                // DateTime uses it; the change itself re-enters this method through the
                // SelectedDay branch.
                SelectedDay = Math.Min(SelectedDay, DateTime.DaysInMonth(DisplayDate.Year, DisplayDate.Month));
                OnUpdateDisplayDateRange();
            }

            else if (e.Property == SelectedViewModeProperty || e.Property == SelectedDayProperty)
            {
                OnUpdateDisplayDateRange();
            }

            // Unit changes reload because InitializeData stores values already converted to the
            // chosen unit.
            if (!_isUpdatingDisplayDateRange && (e.Property == DatasProperty || e.Property == DisplayStartDateProperty || e.Property == DisplayEndDateProperty || e.Property == DisplayDateProperty || e.Property == WelrarenViewModel.IsMgUnitProperty))
            {
                OnUpdateDatas();
            }
        }

        /// <summary>
        /// Leaves every series null, which OnRender shows as the empty-chart text, and a 0 to 100
        /// range so axis labels still draw.
        /// </summary>
        private void ResetData()
        {
            _beforeMeals = null;
            _afterMeals = null;
            _steps = null;
            _notMarkedData = null;
            _minValue = 0;
            _maxValue = 100;
            _minStep = 0;
            _maxStep = 100;
            InvalidateVisual();
        }
        private void InitializeData()
        {
            var viewMode = this.ViewMode;
            // Hidden records are dropped before everything else, including the axis range.
            var allData = Datas.Where(d => d.IsShow).ToList();
            // Deferred query: Any and each series below rerun the filter and ordering.
            var datas = allData.Where(d => d.DateTime.IsBetween(DisplayStartDate, DisplayEndDate)).OrderBy(d => d.DateTime);

            if (!datas.Any())
            {
                ResetData();
                return;
            }

            /// max,min 값을 구할때는 표시 범위 밖의 데이터도 참조
            var isMg = WelrarenViewModel.GetIsMgUnit(this);
            // Pads the range: values 80 to 200 give an axis from 56 to 220. If the extremes are
            // equal and non-zero the range is still non-zero; all zero gives an empty range that
            // OnRender skips.
            _minValue = allData.Min(d => d.GetUnitValue(isMg)) * 0.7;
            _maxValue = allData.Max(d => d.GetUnitValue(isMg)) * 1.1;
            _minStep = allData.Min(d => d.Step) * 0.7;
            _maxStep = allData.Max(d => d.Step) * 1.1;

            double bucketTicks;
            // Uses whole days of the window, and whole hours only when it is under a day; Days
            // truncates, so 7.5 days counts as 7.
            if ((DisplayEndDate - DisplayStartDate).Days == 0)
                bucketTicks = TimeSpan.TicksPerHour * ((DisplayEndDate - DisplayStartDate).Hours) / 50.0;
            else
                bucketTicks = TimeSpan.TicksPerDay * ((DisplayEndDate - DisplayStartDate).Days) / 50.0;

            // Bucket keys count from tick zero, not from DisplayStartDate. Each bucket becomes one
            // Data at its earliest time with the average value, keeping its records in SubItems;
            // GroupBy keeps first-seen order, so the time order survives.
            _beforeMeals = datas.Where(d => d.IsBeforeMeal).GroupBy(d => (long)(d.DateTime.Ticks / bucketTicks)).Select(g => new Data(g.Min(gd => gd.DateTime), g.Average(d => d.GetUnitValue(isMg)), 0) { SubItems = g.ToList() }).ToList();
            _afterMeals = datas.Where(d => d.IsAfterMeal).GroupBy(d => (long)(d.DateTime.Ticks / bucketTicks)).Select(g => new Data(g.Min(gd => gd.DateTime), g.Average(d => d.GetUnitValue(isMg)), 0) { SubItems = g.ToList() }).ToList();
            // The average step count is truncated to an int.
            _steps = datas.Where(d => d.HasStep).GroupBy(d => (long)(d.DateTime.Ticks / bucketTicks)).Select(g => new Data(g.Min(gd => gd.DateTime), (int)g.Average(d => d.Step), 0) { SubItems = g.ToList() }).ToList();
            // Records marked neither before nor after a meal; a record with steps can also appear
            // in a meal series.
            _notMarkedData = datas.Where(d => !d.IsBeforeMeal && !d.IsAfterMeal).GroupBy(d => (long)(d.DateTime.Ticks / bucketTicks)).Select(g => new Data(g.Min(gd => gd.DateTime), g.Average(d => d.GetUnitValue(isMg)), 0) { SubItems = g.ToList() }).ToList();

            InvalidateVisual();
        }


        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Any delta that is not positive, zero included, moves to the next month.
            if (e.Delta > 0)
                WelrarenViewModel.PreviousMonthCommand.Execute(null, this);
            else
                WelrarenViewModel.NextMonthCommand.Execute(null, this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Only a series drawn below can be hit.
            _beforeMealsPoint = _afterMealsPoint = _notMarkedDataPoint = _stepsPoint = null;
            // The clip also trims the crosshair's long lines to the control.
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight)));
            var dataArea = DataArea;
            drawingContext.DrawRectangle(Brushes.White, null, dataArea);
            drawingContext.DrawRectangle(_axisBackgroundBrush, null, new Rect(0, 0, 60, dataArea.Height));
            drawingContext.DrawRectangle(_axisBackgroundBrush, null, new Rect(dataArea.Left, dataArea.Height, dataArea.Width, 50));
            drawingContext.DrawRectangle(_axisBackgroundBrush, null, new Rect(dataArea.Right, 0, 60, dataArea.Height));
            // 1 px line on the plot's right edge.
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromRgb(223, 223, 223)), null, new Rect(dataArea.Right, 0, 1, dataArea.Height));
            // Shifts the y tick and grid tiles so a 50 px line lands on the plot's bottom, which
            // is the value axis zero. Example: height 430 gives offset 30 and plot height 380,
            // with lines at 80, 130 and so on up to 380.
            var offsetY = this.ActualHeight % 100;

            // Moves the tile origin of the x ticks just inside the plot's left edge.
            drawingContext.PushTransform(new TranslateTransform(61, 0));
            drawingContext.DrawRectangle(_xAxisSmallTickBrush, null, new Rect(0, dataArea.Height, dataArea.Width, 7));
            drawingContext.DrawRectangle(_xAxisLargeTickBrush, null, new Rect(0, dataArea.Height, dataArea.Width, 13));
            drawingContext.Pop();

            drawingContext.PushTransform(new TranslateTransform(0, offsetY));
            // Drawing at minus offsetY under a plus offsetY transform keeps the rectangle in place
            // while moving only the tile phase.
            drawingContext.DrawRectangle(_yAxisSmallTickBrush, null, new Rect(53, -offsetY, 7, dataArea.Height));
            drawingContext.DrawRectangle(_yAxisLargeTickBrush, null, new Rect(47, -offsetY, 13, dataArea.Height));
            drawingContext.DrawRectangle(_yAxisSmallTickBrush, null, new Rect(dataArea.Right, -offsetY, 7, dataArea.Height));
            drawingContext.DrawRectangle(_yAxisLargeTickBrush, null, new Rect(dataArea.Right, -offsetY, 13, dataArea.Height));

            // Starts the grid tiles at the plot's left edge.
            drawingContext.PushTransform(new TranslateTransform(60, 0));
            drawingContext.DrawRectangle(_smallGridBrush, null, new Rect(0, -offsetY, dataArea.Width, dataArea.Height));
            drawingContext.DrawRectangle(_largeGridBrush, null, new Rect(0, -offsetY, dataArea.Width, dataArea.Height));
            drawingContext.Pop();
            drawingContext.Pop();

            // Only its infinity check matters: equal start and end dates give a zero divisor and
            // stop after the frame and grid, before labels, series and crosshair.
            double xAxisRatio = dataArea.Width / (DisplayStartDate - DisplayEndDate).TotalSeconds;
            if (double.IsInfinity(xAxisRatio)) return;

            DrawXAxisLabel(drawingContext, DisplayStartDate, DisplayEndDate, dataArea.Width, dataArea.Bottom + 12);
            var unit = WelrarenViewModel.GetIsMgUnit(this) ? "mg/dL" : "mmol/L";
            var unitText = new FormattedText(unit, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial Bold"), 14, new SolidColorBrush(Color.FromRgb(105, 118, 131)));
            // Rotates the unit name 90 degrees about its own anchor so it runs down the plot's
            // left side.
            drawingContext.PushTransform(new RotateTransform(90, 80, 10));
            drawingContext.DrawText(unitText, new Point(80, 10));
            drawingContext.Pop();

            // From here y is 0 at the plot's bottom and grows upward, the space GetYFromValue and
            // GetYFromStep return.
            drawingContext.PushTransform(new ScaleTransform(1, -1) { CenterY = dataArea.Height / 2.0 });

            // Pixels per unit. Example: height 380 over range 56 to 220 gives about 2.317; equal
            // min and max give infinity and skip the labels.
            double yAxisRatio = dataArea.Height / (_maxValue - _minValue);
            if (!double.IsInfinity(yAxisRatio))
            {
                DrawYAxisValues(drawingContext, _minValue, _maxValue, dataArea.Height, 45, false);
            }

            double stepRatio = dataArea.Height / (_maxStep - _minStep);
            if (!double.IsInfinity(stepRatio))
            {
                // Step labels go to the right strip, right-aligned 5 px from the control's edge.
                DrawYAxisValues(drawingContext, _minStep, _maxStep, dataArea.Height, ActualWidth - 5, true);
            }


            // Target band limits from the view model, snapped to pixel centres like the crosshair.
            var pointMin = (int)GetYFromValue(WelrarenViewModel.GetMinimum(this), yAxisRatio) + 0.5;
            var pointMax = (int)GetYFromValue(WelrarenViewModel.GetMaximum(this), yAxisRatio) + 0.5;

            drawingContext.PushOpacity(0.2);
            drawingContext.DrawRectangle(_scopeBrush, null, new Rect(new Point(dataArea.Left, pointMin), new Point(dataArea.Right, pointMax)));
            drawingContext.Pop();
            drawingContext.DrawLine(_scopePen, new Point(dataArea.Left, pointMin), new Point(dataArea.Right, pointMin));
            drawingContext.DrawLine(_scopePen, new Point(dataArea.Left, pointMax), new Point(dataArea.Right, pointMax));

            if (IsBeforeMealShow && _beforeMeals != null && !double.IsInfinity(yAxisRatio))
            {
                // The hit-test dictionaries are filled only here.
                _beforeMealsPoint = RenderValues(drawingContext, _beforeMeals, dataArea, new SolidColorBrush(Color.FromRgb(93, 191, 163)), yAxisRatio, GetYFromValue);
            }

            // Series drawn later sit on top: before-meal, after-meal, unmarked, then steps.
            if (IsAfterMealShow && _afterMeals != null && !double.IsInfinity(yAxisRatio))
            {
                _afterMealsPoint = RenderValues(drawingContext, _afterMeals, dataArea, new SolidColorBrush(Color.FromRgb(114, 203, 244)), yAxisRatio, GetYFromValue);
            }

            if (IsNoMarkedDataShow && _notMarkedData != null && !double.IsInfinity(yAxisRatio))
            {
                _notMarkedDataPoint = RenderValues(drawingContext, _notMarkedData, dataArea, new SolidColorBrush(Color.FromRgb(171, 71, 188)), yAxisRatio, GetYFromValue);
            }

            if (IsStepShow && _steps != null && !double.IsInfinity(stepRatio))
            {
                _stepsPoint = RenderValues(drawingContext, _steps, dataArea, new SolidColorBrush(Color.FromRgb(131, 109, 240)), stepRatio, GetYFromStep);
            }
            // Ends the flip so the empty text and the crosshair use normal coordinates.
            drawingContext.Pop();

            // InitializeData sets all four lists even when some are empty, so this text follows
            // ResetData or a chart not yet loaded.
            if (_beforeMeals == null && _afterMeals == null && _steps == null && _notMarkedData == null)
            {
                drawingContext.PushOpacity(0.5);
                var empty = new FormattedText(LanguageProvider.Instance["Chart_Empty"], CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial Bold"), 48, Brushes.Gray);
                empty.TextAlignment = TextAlignment.Center;
                drawingContext.DrawText(empty, new Point(dataArea.Left + dataArea.Width / 2, dataArea.Height / 2 - empty.Height / 2));
                drawingContext.Pop();
            }
            // Drawn last so it sits above every series, at the transform last set by OnMouseMove.
            drawingContext.DrawDrawing(crossHairVisual);
            drawingContext.Pop();

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Draws one series as a filled area with a 1 px outline and a 3 px dot per point, and
        /// returns the point-to-Data map used by HitTest; an empty list draws only the baseline and
        /// returns an empty map.
        /// </summary>
        private Dictionary<Point, Data> RenderValues(DrawingContext drawingContext, IList<Data> data, Rect dataArea, Brush brush, double ratio, Func<double, double, double> getYFromData)
        {
            if (data == null)
                return null;

            var points = new Dictionary<Point, Data>();

            // Clones keep the passed brush at full opacity for the dots.
            Brush fillBrush = brush.Clone();
            fillBrush.Opacity = 0.1;

            Brush strokeBrush = brush.Clone();
            strokeBrush.Opacity = 0.5;

            // The area is closed down to the baseline: it starts at (dataArea.Left, 0), the
            // plot's bottom-left in flipped coordinates, and ends at the bottom-right corner added
            // next.
            var polyLine = new PolyLineSegment(data.Select(item => new Point(GetXFromDate(item.DateTime, dataArea), getYFromData(item.Value, ratio))), true);
            polyLine.Points.Add(new Point(dataArea.Right, 0));
            // The figure is left open, but WPF fills open figures as if closed, so the fill
            // reaches the baseline.
            var figure = new PathGeometry(new[] { new PathFigure(new Point(dataArea.Left, 0), new[] { polyLine }, false) });
            drawingContext.DrawGeometry(fillBrush, new Pen(strokeBrush, 1.0), figure);

            // Stops before the added corner point, so index i matches data[i].
            for (int i = 0; i < polyLine.Points.Count - 1; i++)
            {
                drawingContext.DrawEllipse(brush, null, polyLine.Points[i], 3, 3);
                // Two items drawn at the same point share a key; the later one replaces the
                // earlier.
                points[polyLine.Points[i]] = data[i];
            }
            return points;
        }

        /// <summary>
        /// Linear map of the window onto the plot width. Example: Left 60, width 400, a 7-day
        /// window and a date 3.5 days in give 0.5 × 400 + 60 = 260; dates outside the window fall
        /// outside the plot.
        /// </summary>
        protected double GetXFromDate(DateTime date, Rect dataArea)
        {
            var numerator = (date - DisplayStartDate).TotalMilliseconds;
            var denominator = (DisplayEndDate - DisplayStartDate).TotalMilliseconds;

            var fraction = numerator / denominator;
            return dataArea.Width * fraction + dataArea.Left;
        }

        /// <summary>
        /// Example: min 56, ratio 2.317 and value 128 give 166.8 px above the bottom in flipped
        /// space.
        /// </summary>
        protected double GetYFromValue(double value, double ratio)
        {
            return ((value - _minValue) * ratio);
        }

        protected double GetYFromStep(double value, double ratio)
        {
            return ((value - _minStep) * ratio);
        }


        private void DrawXAxisLabel(DrawingContext drawingContext, DateTime min, DateTime max, double dataAreaWidth, double offsetY)
        {
            // Seconds per pixel; one label every 50 px.
            var ratio = (max - min).TotalSeconds / dataAreaWidth;
            var count = (int)(dataAreaWidth / 50);
            // Short labels are used when the window has more days than labels fit. Example: width
            // 400 fits 8 labels, so a week shows time and date while a 30-day month shows month
            // and day only.
            var isShortText = count < (max - min).TotalDays;
            // Starts at the default date, so the first label always carries its date.
            var prevDate = new DateTime();

            for (var y = 0; y < dataAreaWidth; y += 50)
            {
                var date = min.Add(TimeSpan.FromSeconds(y * ratio));
                string format;
                if (isShortText)
                {
                    format = date.ToString("MM/dd");
                }
                else if (prevDate == date.Date)
                {
                    format = date.ToString("HH:mm");
                }
                else
                {
                    format = date.ToString("HH:mm\nMM/dd");
                    prevDate = date.Date;
                }
                var text = new FormattedText(format, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial Bold"), 14, new SolidColorBrush(Color.FromRgb(105, 118, 131)));
                text.TextAlignment = TextAlignment.Center;
                // Centred on x = 60 + y, the plot's left edge plus the label's pixel offset.
                drawingContext.DrawText(text, new Point(y + 60, offsetY));
            }
        }

        protected void DrawYAxisValues(DrawingContext drawingContext, double min, double max, double dataAreaHeight, double offsetX, bool isStep)
        {
            // Whole numbers for mg/dL and steps, one decimal for mmol/L.
            var format = WelrarenViewModel.GetIsMgUnit(this) | isStep ? "#,##0" : "#,##0.0";
            // Units per pixel; a label every 50 px starting at min on the plot's bottom, matching
            // the large grid lines. Example: 56 to 220 over 380 px puts 77.6 at 50 px, shown as 78
            // in mg/dL.
            var ratio = (max - min) / dataAreaHeight;
            for (var y = 0; y < dataAreaHeight; y += 50)
            {
                var label = new FormattedText((y * ratio + min).ToString(format), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Arial Bold"), 14, new SolidColorBrush(Color.FromRgb(105, 118, 131)));
                label.TextAlignment = TextAlignment.Right;
                // Flips each label back about its own line so the text reads upright under the
                // outer flip, centred vertically on the grid line.
                drawingContext.PushTransform(new ScaleTransform(1, -1) { CenterY = y });
                drawingContext.DrawText(label, new Point(offsetX, y - label.Height / 2));
                drawingContext.Pop();
            }
        }
    }
}
