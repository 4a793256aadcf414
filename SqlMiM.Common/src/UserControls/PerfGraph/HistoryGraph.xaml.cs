using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace SqlMiM.Common.UserControls.PerfGraph
{
    /// <summary>
    /// Interaction logic for HistoryGraph.xaml
    /// </summary>
    public partial class HistoryGraph : UserControl, INotifyPropertyChanged
    {
        #region Constructor
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public HistoryGraph()
        {
            InitializeComponent();

            Group = new HistoryGraphGroup();

            // The delegate is created once and reused for every queued refresh.
            _refreshCallback = new DispatcherOperationCallback(DoRefresh);

            InitializeRenderData();

            // The X axis values are seconds, so they are labelled as times by ConvertTimeToString.
            _xAxisTimeline.HashLabelConverter = new ValueToLabelHandler(ConvertTimeToString);

            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
        }


        /// <summary>
        /// Initializes data structures used to render the graph.
        /// </summary>
        void InitializeRenderData()
        {
            _drawingGroup = new DrawingGroup();

            _pathGeometry = new PathGeometry();

            _renderBrush.ImageSource = new DrawingImage(_drawingGroup);
        }

        #endregion Constructor

        #region Event handling - Properties (dependency)

        /// <summary>
        /// When a Points visible property changes, update the current status, fire a property changed event,
        /// and refresh data.
        /// </summary>
        /// <param name="d">The HistoryGraph that raised the event</param>
        /// <param name="e">Event data</param>
        static void OnPointsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Invalidate the cached maximum before recomputing YMaxValue, so that CurrentMaxValue
            // is recalculated for the new visible window instead of returning the value from the
            // old one.
            HistoryGraph graph = d as HistoryGraph;

            graph.InvalidateMaxValues();

            graph.UpdateYMaxValue();

            graph.NotifyPropertyChanged(e.Property.Name);
        }


        /// <summary>
        /// When the FixedMaxValue changes, compute the current value of YMaxValue, since
        /// it may have changed.
        /// </summary>
        static void OnFixedMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HistoryGraph graph = d as HistoryGraph;
            // Only the FixedMax mode reads FixedMaxValue, so in any other mode a change has no
            // effect on YMaxValue.
            if (graph.GraphType == HistoryGraphType.FixedMax)
            {
                graph.UpdateYMaxValue();
            }
        }


        static object CoerceFixedMax(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;
            // The fixed maximum is kept finite and positive. NaN, infinity, zero and negative
            // values all become 0.01, which is the same as the registered default.
            if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
            {
                return 0.01;
            }

            return value;
        }


        #endregion Event handling - Properties

        #region Event handling - Properties (dependency, callbacks)

        /// <summary>
        /// When the GraphType changes, refresh the data.
        /// </summary>
        /// <param name="d">The HistoryGraph that raised the event</param>
        /// <param name="e">Event data</param>
        static void OnGraphTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change of mode alters how YMaxValue is chosen, so a redraw is queued through the
            // coalescing RefreshData path.
            HistoryGraph g = d as HistoryGraph;
            g.RefreshData();
        }

        /// <summary>
        /// When the visibility of the UserControl changes, refresh the data.
        /// </summary>
        /// <param name="sender">The UserControl that raised the event</param>
        /// <param name="e">Event data</param>
        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden graphs skip drawing in DoRefresh, so one redraw is requested when the control
            // becomes visible again.
            if ((bool)e.NewValue)
            {
                RefreshData();
            }
        }


        #endregion Event handling - Properties (dependency, callbacks)

        #region Event handling - Properties (non-dependency)

        /// <summary>
        /// Event that an observer can add itself to to be notified when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// This method is called to invoke the PropertyChanged event.
        /// </summary>
        /// <param name="info">The name of the property that changed</param>
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion Event handling - Properties (non-dependency)

        #region Implementation

        #region XAML

        public static readonly DependencyProperty FirstTimeVisibleProperty = DependencyProperty.Register("FirstTimeVisible", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan(), new PropertyChangedCallback(OnPointsVisibleChanged)));

        public static readonly DependencyProperty FixedMaxValueProperty = DependencyProperty.Register("FixedMaxValue", typeof(double), typeof(HistoryGraph), new UIPropertyMetadata(0.01d, new PropertyChangedCallback(OnFixedMaxChanged), new CoerceValueCallback(CoerceFixedMax)));

        public static readonly DependencyProperty GraphDurationProperty = DependencyProperty.Register("GraphDuration", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan()));

        /// <summary>
        /// ValidateGraphType rejects any value outside the three defined modes, so SetValue throws
        /// for an undefined value before it is stored.
        /// </summary>
        public static readonly DependencyProperty GraphTypeProperty = DependencyProperty.Register("GraphType", typeof(HistoryGraphType), typeof(HistoryGraph), new UIPropertyMetadata(HistoryGraphType.Relative, new PropertyChangedCallback(OnGraphTypeChanged)), new ValidateValueCallback(ValidateGraphType));

        public static readonly DependencyProperty MajorTimeIntervalProperty = DependencyProperty.Register("MajorTimeInterval", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan(0)));

        public static readonly DependencyProperty MinorTimeIntervalProperty = DependencyProperty.Register("MinorTimeInterval", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan(0)));

        public static readonly DependencyProperty MajorValueIntervalProperty = DependencyProperty.Register("MajorValueInterval", typeof(int), typeof(HistoryGraph), new UIPropertyMetadata(0));

        public static readonly DependencyProperty MinorValueIntervalProperty = DependencyProperty.Register("MinorValueInterval", typeof(int), typeof(HistoryGraph), new UIPropertyMetadata(0));

        public static readonly DependencyProperty ScrollBrushProperty = DependencyProperty.Register("ScrollBrush", typeof(Brush), typeof(HistoryGraph), new UIPropertyMetadata(Brushes.Gray));

        public static readonly DependencyProperty ScrollIntervalProperty = DependencyProperty.Register("ScrollInterval", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan()));

        public static readonly DependencyProperty VerticalAxisConverterProperty = DependencyProperty.Register("VerticalAxisConverter", typeof(ValueToLabelHandler), typeof(HistoryGraph), new UIPropertyMetadata(null));

        public static readonly DependencyProperty VisibleIntervalProperty = DependencyProperty.Register("VisibleInterval", typeof(TimeSpan), typeof(HistoryGraph), new UIPropertyMetadata(new TimeSpan(), new PropertyChangedCallback(OnPointsVisibleChanged)));


        /// <summary>
        /// The graph will only show data points that occurred during the specified span of time.
        /// Data points are measured in seconds since the last element of the history was sampled.
        /// </summary>
        public TimeSpan FirstTimeVisible
        {
            get { return (TimeSpan)GetValue(FirstTimeVisibleProperty); }
            set { SetValue(FirstTimeVisibleProperty, value); }
        }


        /// <summary>
        /// The maximum value of the Y axis when GraphType == HistoryGraphType.FixedMax.
        /// Changing this value will cause YMaxValue to change if GraphType == FixedMax.
        /// </summary>
        public double FixedMaxValue
        {
            get { return (double)GetValue(FixedMaxValueProperty); }
            set { SetValue(FixedMaxValueProperty, value); }
        }


        /// <summary>
        /// The time span of the data that the graph will display
        /// </summary>
        public TimeSpan GraphDuration
        {
            get { return (TimeSpan)GetValue(GraphDurationProperty); }
            set { SetValue(GraphDurationProperty, value); }
        }


        /// <summary>
        /// Specifies how the graph chooses its max value.
        /// </summary>
        public HistoryGraphType GraphType
        {
            get { return (HistoryGraphType)GetValue(GraphTypeProperty); }
            set { SetValue(GraphTypeProperty, value); }
        }


        /// <summary>
        /// Specifies how often the graph will update. It will update on the nearest multiple of this time
        /// in DateTime.UtcNow.
        /// </summary>
        public TimeSpan UpdateInterval
        {
            get { return _group.UpdateInterval; }
            set { _group.UpdateInterval = value; }
        }


        /// <summary>
        /// The group that contains this graph.  Setting this property will shut down the timer on the
        /// group that this graph currently belongs ti (if any) and start a new timer on the
        /// group that it's being added to.
        /// If this property is set to null, a new group will be created for this grpah
        /// to run in.
        /// </summary>
        public HistoryGraphGroup Group
        {
            get { return _group; }
            set
            {
                // A null group is replaced with a new one that keeps the current update interval.
                // While SwitchGroup runs, _group still refers to the previous group; in the
                // constructor that previous group is null.
                if (value == null)
                {
                    value = new HistoryGraphGroup(_group.UpdateInterval);
                }

                value.SwitchGroup(this);

                _group = value;
            }
        }


        public bool IsRunning { get; set; }


        /// <summary>
        /// The time difference between the main reference lines
        /// </summary>
        public TimeSpan MajorTimeInterval
        {
            get { return (TimeSpan)GetValue(MajorTimeIntervalProperty); }
            set { SetValue(MajorTimeIntervalProperty, value); }
        }


        /// <summary>
        /// The number of different levels of the Y axis index that will be labeled.
        /// </summary>
        public int MajorValueInterval
        {
            get { return (int)GetValue(MajorValueIntervalProperty); }
            set { SetValue(MajorValueIntervalProperty, value); }
        }


        /// <summary>
        /// The time difference between the small reference lines
        /// </summary>
        public TimeSpan MinorTimeInterval
        {
            get { return (TimeSpan)GetValue(MinorTimeIntervalProperty); }
            set { SetValue(MinorTimeIntervalProperty, value); }
        }


        /// <summary>
        /// The number of different levels of the Y axis index.
        /// </summary>
        public int MinorValueInterval
        {
            get { return (int)GetValue(MinorValueIntervalProperty); }
            set { SetValue(MinorValueIntervalProperty, value); }
        }


        /// <summary>
        /// The brush that is used to draw the scroll line
        /// </summary>
        public Brush ScrollBrush
        {
            get { return (Brush)GetValue(ScrollBrushProperty); }
            set { SetValue(ScrollBrushProperty, value); }
        }


        /// <summary>
        /// The time between scroll updates
        /// </summary>
        public TimeSpan ScrollInterval
        {
            get { return (TimeSpan)GetValue(ScrollIntervalProperty); }
            set { SetValue(ScrollIntervalProperty, value); }
        }


        /// <summary>
        /// This property is used to convert the value of the Vertical axis to label strings.
        /// </summary>
        public ValueToLabelHandler VerticalAxisConverter
        {
            get { return (ValueToLabelHandler)GetValue(VerticalAxisConverterProperty); }
            set { SetValue(VerticalAxisConverterProperty, value); }
        }


        /// <summary>
        /// Time span that the graph will render at one time.
        /// </summary>
        public TimeSpan VisibleInterval
        {
            get { return (TimeSpan)GetValue(VisibleIntervalProperty); }
            set { SetValue(VisibleIntervalProperty, value); }
        }


        /// <summary>
        /// The coordinate of the vertical axis that the graph is rendered at
        /// </summary>
        public double YMaxValue { get; set; }

        #endregion XAML

        #region Member variables

        /// <summary>
        /// Cached value of the CurrentMaxValue property (See comments for the CurrentMaxValue property)
        /// </summary>
        double _currentMaxValue = double.NaN;


        /// <summary>
        /// List of data series
        /// </summary>
        List<HistoryData> _dataList = new List<HistoryData>();


        /// <summary>
        /// PathFigure being drawn for each dataset
        /// </summary>
        Dictionary<object, PathFigure> _dataPathFigure = new Dictionary<object, PathFigure>();


        /// <summary>
        /// LUT for the data series
        /// </summary>
        Dictionary<object, HistoryData> _dataTable = new Dictionary<object, HistoryData>();


        /// <summary>
        /// The DrawingGroup that contains what this graph renders
        /// </summary>
        DrawingGroup _drawingGroup;


        /// <summary>
        /// The last time that this graph scrolled.  If the graph was started at an arbitrary time,
        /// the graph will start scrolling at the nearest ScrollInterval after that start at that time.
        /// </summary>
        DateTime _lastScrollTime = DateTime.UtcNow;


        /// <summary>
        /// The last time that the graph was updated
        /// </summary>
        DateTime _lastUpdate = DateTime.UtcNow;


        /// <summary>
        /// Part of the Group property.  This object provides timing and synchronization services for
        /// all of the graph in the group
        /// </summary>
        HistoryGraphGroup _group;


        /// <summary>
        /// Check if the graph is calculating the points. In this case another
        /// call to update will simply be dropped.
        /// </summary>
        bool _isUpdating = false;


        /// <summary>
        /// Contains the path geometry being rendered.
        /// This is reused on each update call in order to minimize garbage collection time.
        /// </summary>
        PathGeometry _pathGeometry;


        /// <summary>
        /// Callback on the UI thread that is used to refresh the data on the graph.
        /// 
        /// This callback is added during the ctor, to the UI thread's dispatcher.
        /// </summary>
        DispatcherOperationCallback _refreshCallback;


        /// <summary>
        /// Check if the graph data needs to be refreshed. When it becomes
        /// false again a refresh request needs to be invokated again.
        /// </summary>
        bool _needsRefresh = false;


        /// <summary>
        /// The number of history objects that we have populated with data to
        /// display in the graph.
        /// </summary>
        int _numberOfHistoryDataPopulated = 0;


        /// <summary>
        /// The first history object that has data. This is an optimization
        /// so we can bail early if we have to find valid data.
        /// </summary>
        int _firstHistoryDataPopulated = -1;

        #endregion Member variables

        #region Properties

        /// <summary>
        /// Contains the maximum value of any point that's visible in the current time
        /// interval for the graph.
        /// </summary>
        double CurrentMaxValue
        {
            get
            {
                // NaN marks the cached maximum as invalid. Any real value, including 0, is
                // returned as it is.
                if (Double.IsNaN(_currentMaxValue))
                {
                    ComputeCurrentMaxValue();
                }
                return _currentMaxValue;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Binds this history graph to a data set
        /// </summary>
        /// <param name="historyData">The data to bind to</param>
        public void AddHistoryData(HistoryData historyData)
        {
            if (historyData == null)
            {
                throw new ArgumentNullException("historyData");
            }
            // Dictionary.Add throws on a duplicate or null name before the list or figures are
            // touched, so a rejected series leaves the graph unchanged.
            _dataTable.Add(historyData.Name, historyData);
            _dataList.Add(historyData);
            // Shape series are closed and filled. Line series stay open and are only stroked.
            bool close = historyData.Type == HistoryDataType.Shape;
            // Each figure starts at (0,0) with no segments. RenderCurrentPoints rebuilds the
            // segments on every draw.
            PathFigure pathFigure = new PathFigure(new Point(), new LineSegment[] {}, close);
            pathFigure.IsFilled = close;
            _dataPathFigure.Add(historyData.Name, pathFigure);
            _pathGeometry.Figures.Add(pathFigure);
        }


        /// <summary>
        /// Reset all the data values in the graph to the same state as when the graph was created, without removing the
        /// data sources.
        /// </summary>
        public void ClearData()
        {
            ClearData(false);
        }


        /// <summary>
        /// Reset all the data values in the graph to the state when the graph was created.
        /// This means that all HistoryData objects wil be removed if the removeHistoryData
        /// parameter is true.
        /// </summary>
        /// <param name="removeHistoryData">Flag indicating whether or not to remove history data.</param>
        public void ClearData(bool removeHistoryData)
        {
            for (int i = 0; i < _dataList.Count; i++)
            {
                _dataList[i].ClearData();
            }

            if (removeHistoryData)
            {
                _dataTable.Clear();
                _dataList.Clear();
                _dataPathFigure.Clear();
                _pathGeometry.Figures.Clear();
            }

            // Resetting the counters makes DoRefresh skip RenderCurrentPoints, so the redraw below
            // leaves the drawing empty until data arrives again.
            _numberOfHistoryDataPopulated = 0;
            _firstHistoryDataPopulated = -1;

            RefreshData();
        }

        private class PointXValueComparer : IComparer<Point>
        {
            public int Compare(Point p1, Point p2)
            {
                return p1.X.CompareTo(p2.X);
            }
        }

        /// <summary>
        /// Compares points by their X value
        /// </summary>
        PointXValueComparer _pointComparer = new PointXValueComparer();


        /// <summary>
        /// Find the greatest value of all of the points in the graph
        /// </summary>
        void ComputeCurrentMaxValue()
        {
            // The maximum starts at 0, so series that contain only zero or negative values leave
            // it at 0. With no populated series the result is also 0.
            _currentMaxValue = 0;
            if (_numberOfHistoryDataPopulated > 0)
            {
                foreach (HistoryData dataSeries in _dataList)
                {
                    // Loop through all of the points rendered in the graph to find the greatest value (other than 0)
                    if (dataSeries.HasData)
                    {
                        // Find the starting and ending index of the points that we need to check
                        Point startPoint = new Point(FirstTimeVisible.TotalSeconds, 0.0);
                        // The window covers VisibleInterval seconds starting at FirstTimeVisible,
                        // in the same X units that ComputePoints returns.
                        Point endPoint = new Point(startPoint.X + VisibleInterval.TotalSeconds, 0.0);

                        Point[] points = dataSeries.ComputePoints(_lastUpdate);
                        // Array.BinarySearch requires points to be sorted by X, which the comparer
                        // checks. A miss returns the bitwise complement of the index of the next
                        // larger element.
                        int startIndex = Array.BinarySearch(points, startPoint, _pointComparer);
                        int endIndex = Array.BinarySearch(points, endPoint, _pointComparer);

                        if (startIndex < 0)
                        {
                            // On a miss, step back one point so that the segment entering the
                            // window is counted. For example, with X values 0, 5 and 10 and a
                            // start of 7, the complement is 2, so the search begins at index 1 (X
                            // = 5). A start before the first point clamps to 0.
                            startIndex = ~startIndex - 1;

                            if (startIndex < 0)
                            {
                                startIndex = 0;
                            }
                        }

                        if (endIndex < 0)
                        {
                            // On a miss, the complement is the first point past the end, which is
                            // included so that the segment leaving the window is counted. If the
                            // end lies beyond every point, the last index is used.
                            endIndex = ~endIndex;

                            if (endIndex >= points.Length)
                            {
                                endIndex = points.Length - 1;
                            }
                        }

                        for (int i = startIndex; i <= endIndex; i++)
                        {
                            Double val = points[i].Y;

                            if (val > _currentMaxValue)
                            {
                                _currentMaxValue = val;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Updates YMaxValue based on the current HistoryGraphType and values of FixedMaxValue and MaxValue,
        /// then notifies observers if YMaxValue has changed.
        /// </summary>
        void UpdateYMaxValue()
        {
            double renderHeight = 0;
            double oldMaxValue = YMaxValue;
            YMaxValue = 0;

            switch (GraphType)
            {
                case HistoryGraphType.Relative:
                    // Relative mode uses the largest visible value as the top of the axis, so the
                    // peak touches the top edge.
                    YMaxValue = CurrentMaxValue;
                    renderHeight = YMaxValue;
                    break;
                case HistoryGraphType.FixedMax:
                    YMaxValue = FixedMaxValue;
                    renderHeight = YMaxValue;
                    break;
                case HistoryGraphType.GraphMax:
                    // GraphMax adds 12.5% headroom above the peak. For example, a peak of 80 gives
                    // a maximum of 90.
                    YMaxValue = CurrentMaxValue * 1.125;
                    renderHeight = YMaxValue;
                    break;
                default:
                    throw new NotImplementedException("Unhandled HistoryGraphType: " + GraphType);
            }

            // The viewbox is in absolute drawing units: X runs from FirstTimeVisible over
            // VisibleInterval seconds, and Y runs from 0 to renderHeight. Because the brush
            // stretches with Fill, this range is scaled to the border, which zooms the visible
            // slice of the drawing.
            _renderBrush.Viewbox = new Rect(FirstTimeVisible.TotalSeconds, 0, VisibleInterval.TotalSeconds, renderHeight);

            // Observers are notified only when the maximum actually changes.
            if (YMaxValue != oldMaxValue)
            {
                // Only notify if the value actually changed
                NotifyPropertyChanged("YMaxValue");
            }
        }


        /// <summary>
        /// Request a graph update. This request will be dispatched
        /// to the UI thread.
        /// </summary>
        void RefreshData()
        {
            // Requests are coalesced, so at most one DoRefresh is queued at a time, however many
            // updates arrive.
            if (!_needsRefresh)
            {
                _needsRefresh = true;

                // Call DoRefresh on the UI thread
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, _refreshCallback, null);
            }
        }


        /// <summary>
        /// Call back. Actually updates the data on the graph.
        /// </summary>
        object DoRefresh(object unused)
        {
            // The flag is cleared first, so a request made while this refresh runs queues a fresh
            // one instead of being lost.
            _needsRefresh = false;

            // Nothing is drawn while hidden. OnIsVisibleChanged queues a refresh once the control
            // is shown.
            if (IsVisible)
            {
                // If the Y Max value of the graph has changed, we need to update the
                // entire graph, so update the render data
                UpdateYMaxValue();

                // Opening the DrawingGroup replaces its whole content. When no series is
                // populated, the group is left empty.
                using (DrawingContext dc = _drawingGroup.Open())
                {
                    // Draw the history data onto the graph
                    if (_numberOfHistoryDataPopulated > 0)
                    {
                        RenderCurrentPoints(dc);
                    }
                } // using DrawingContext
            }

            return null;
        }


        /// <summary>
        /// Lazily called method to clear out cached values that are used when rendering the graph.
        /// </summary>
        void InvalidateMaxValues()
        {
            _currentMaxValue = double.NaN;
        }


        /// <summary>
        /// Removes the binding to a data set
        /// </summary>
        /// <param name="historyData">Data to unbind from</param>
        public void RemoveHistoryData(HistoryData historyData)
        {
            if (historyData == null)
            {
                throw new ArgumentNullException("historyData");
            }

            // Removal happens only if this exact instance is registered under its name. A
            // different object that shares the name is ignored.
            if (object.ReferenceEquals(historyData, GetHistoryData(historyData.Name)))
            {
                PathFigure pathFigure;
                if (_dataPathFigure.TryGetValue(historyData.Name, out pathFigure))
                {
                    // The figure is removed from the shared geometry as well, so the series is no
                    // longer drawn.
                    _pathGeometry.Figures.Remove(pathFigure);
                }
                _dataTable.Remove(historyData.Name);
                _dataPathFigure.Remove(historyData.Name);
                _dataList.Remove(historyData);
            }
        }


        /// <summary>
        /// Renders the current set of data points
        /// </summary>
        /// <param name="dc"></param>
        void RenderCurrentPoints(DrawingContext dc)
        {
            if (_dataList == null)
            {
                return;
            }

            foreach (HistoryData dataSeries in _dataList)
            {
                // If the data set has one or more points
                if (dataSeries.HasData)
                {
                    // If the data set looks like a bunch of bars, then close the figure off on the right hand side.
                    bool formBars = (dataSeries.Type == HistoryDataType.Shape);

                    Point[] points = dataSeries.ComputePoints(_lastUpdate);
                    // Every series in _dataList has a figure under its name, added in
                    // AddHistoryData and removed together with it.
                    PathFigure pathFigure = _dataPathFigure[dataSeries.Name];

                    // The figure is reused across draws to avoid allocations, so its old segments
                    // must be cleared first.
                    pathFigure.Segments.Clear();
                    
                    // Render the points
                    for (int count = 0; count < points.Length; count++)
                    {
                        Point pt = points[count];
                        // For shapes the segments are not stroked; the outline comes only from the
                        // fill.
                        pathFigure.Segments.Add(new LineSegment(pt, !formBars));
                    }
                    if (formBars)
                    {
                        // End by drawing a horizontal line to the end of the history data.
                        double x = Math.Min(GraphDuration.TotalSeconds, points[points.Length - 1].X + UpdateInterval.TotalSeconds);
                        pathFigure.Segments.Add(new LineSegment(new Point(x, 0), true));

                        // Fill the area enclosed by the line.
                        dc.DrawGeometry(dataSeries.Fill, null, _pathGeometry.GetCurrentValueAsFrozen() as PathGeometry);
                    }
                    else
                    {
                        // No area to fill.  Just draw the line.
                        dc.DrawGeometry(null, dataSeries.Stroke, _pathGeometry.GetCurrentValueAsFrozen() as PathGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// Start updating the graph
        /// </summary>
        public void Start()
        {
            _group.Start();
        }


        /// <summary>
        /// Internal method called by the HistoryDataGroup to indicate that it's time to start updating the
        /// data on the graph
        /// </summary>
        /// <param name="startTime">The last time that the data in the graph was updated</param>
        internal void StartRunning(DateTime startTime)
        {
            // The scroll origin is reset to the group's time even if the graph is already running.
            _lastScrollTime = startTime;

            if (IsRunning == false)
            {
                IsRunning = true;

                NotifyPropertyChanged("IsRunning");
            }
        }


        /// <summary>
        /// Stop updating the graph.  This only stops updating the graph and does not stop any other graphs
        /// in the HistoryGraphGroup
        /// </summary>
        public void Stop()
        {
            _group.Stop();
        }


        /// <summary>
        /// Internal method called by the HistoryDataGroup to indicate that it's time to stop updating the
        /// data on the graph
        /// </summary>
        internal void StopRunning()
        {
            if (IsRunning == true)
            {
                IsRunning = false;

                NotifyPropertyChanged("IsRunning");
            }
        }


        /// <summary>
        /// Stop all graphs in the HistoryGraphGroup
        /// </summary>
        public void Pause()
        {
            _group.Pause();
        }


        /// <summary>
        /// Force all of the data sets to update their points lists at the time of the last update.
        /// </summary>
        public void UpdateData()
        {
            UpdateData(_lastUpdate);
        }


        /// <summary>
        /// Force all of the data sets to update their points lists.
        /// </summary>
        public void UpdateData(DateTime currentTime)
        {
            // This is a re-entrancy guard. A nested call made while an update is in progress is
            // dropped, not queued.
            if (!_isUpdating)
            {
                _isUpdating = true;

                // ComputePoints in later redraws is measured against this time.
                _lastUpdate = currentTime;

                bool updated = false;

                int numHistoryData = _dataList.Count;

                // Update every existing data point
                if (_numberOfHistoryDataPopulated > 0)
                {
                    updated = true;

                    // Reset to 0 for the current update. Will be updated to the
                    // right value below.
                    _numberOfHistoryDataPopulated = 0;
                    _firstHistoryDataPopulated = -1;
                }

                for (int i = 0; i < numHistoryData; i++)
                {
                    HistoryData dataSeries = _dataList[i];

                    // The populated count and first index are rebuilt from the HasData value of
                    // each series after its own update.
                    dataSeries.UpdateData(currentTime);

                    if (dataSeries.HasData)
                    {
                        updated = true;
                        _numberOfHistoryDataPopulated++;
                        if (_firstHistoryDataPopulated == -1)
                        {
                            _firstHistoryDataPopulated = i;
                        }
                    }
                }

                if (updated)
                {
                    // New points may change the visible peak, so the cached maximum is dropped
                    // before the redraw is queued.
                    InvalidateMaxValues();
                    RefreshData();
                }

                // A zero or negative ScrollInterval would never advance the loop below, so it is
                // skipped.
                if (ScrollInterval.Ticks > 0)
                {
                    // Bring _lastScrollTime up to the last ScrollInterval
                    while ((currentTime - _lastScrollTime) > ScrollInterval)
                    {
                        _lastScrollTime += ScrollInterval;
                    }
                }

                _isUpdating = false;
            }
        }


        /// <summary>
        /// Converts a time value measured in seconds to a string that can be displayed as a value
        /// on the X axis.
        /// </summary>
        /// <param name="value">Value that needs to be converted</param>
        string ConvertTimeToString(double value)
        {
            // Values are rounded to whole seconds. Removing a leading zero-hour field turns 75 s,
            // shown as "00:01:15", into "01:15". Spans of a day or more keep their day prefix.
            string returnValue = TimeSpan.FromSeconds(Math.Round(value)).ToString();

            if (returnValue.StartsWith("00:"))
            {
                // Remove the 0 hours value
                returnValue = returnValue.Substring(3, returnValue.Length - 3);
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the dataset bound with the specified name, if it exists
        /// </summary>
        /// <param name="name">The name of the dataset to retrieve</param>
        /// <returns>The data set with that name</returns>
        public HistoryData GetHistoryData(string name)
        {
            HistoryData data;
            // Returns null when no series has that name. A null name throws from the dictionary.
            _dataTable.TryGetValue(name, out data);
            return data;
        }

        /// <summary>
        /// Decide whether or not to accept a value for the GraphType property.
        /// </summary>
        static bool ValidateGraphType(object value)
        {
            switch ((HistoryGraphType)value)
            {
                case HistoryGraphType.Relative:
                case HistoryGraphType.FixedMax:
                case HistoryGraphType.GraphMax:
                    return true;
                default:
                    return false;
            }
        }

        #endregion Methods

        #endregion Implementation
    }
}
