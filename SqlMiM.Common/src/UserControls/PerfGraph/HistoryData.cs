/*
 * Keeps a time-stamped series of values for one graph line and turns it into points measured back
 * from the current time. AddData puts new samples into a pending list, and they reach the live
 * list only when UpdateData runs, which merges them, sorts by timestamp and drops samples older
 * than Duration. A running count of nonzero samples drives HasData, and ComputePoints draws only
 * from the live list while HasData is true, so UpdateData must run before ComputePoints on each
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;

namespace SqlMiM.Common.UserControls.PerfGraph
{
    public class HistoryData : INotifyPropertyChanged
    {
        private Brush _fill;
        private Pen _stroke;
        private HistoryDataType type;
        private bool _hasData;
        /// <summary>
        /// Counts the nonzero samples still waiting in _valuesToAdd; UpdateData moves this count
        /// into NonZeroValueCount.
        /// </summary>
        private int _numNonZeroToAdd;
        private int _numNonZeroValues;
        private List<TimeValueNode> _values;
        private List<TimeValueNode> _valuesToAdd;

        public TimeSpan Duration { get; set; }

        public Brush Fill
        {
            get { return _fill; }
            set
            {
                // Compares references, so assigning a different brush that looks the same still
                // raises the Fill notification.
                if (_fill != value)
                {
                    _fill = value;
                    NotifyPropertyChanged("Fill");
                }
            }
        }

        public Pen Stroke
        {
            get { return _stroke; }
            set
            {
                if (_stroke != value)
                {
                    _stroke = value;
                    NotifyPropertyChanged("Stroke");
                }
            }
        }

        public HistoryDataType Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        public bool HasData
        {
            get { return _hasData; }
            private set
            {
                if (_hasData != value)
                {
                    _hasData = value;
                    NotifyPropertyChanged("HasData");
                }
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// Setting this keeps HasData equal to whether any nonzero sample is live, so a series
        /// holding only zeros reports no data and draws nothing.
        /// </summary>
        private int NonZeroValueCount
        {
            get { return _numNonZeroValues; }
            set
            {
                if (_numNonZeroValues != value)
                {
                    _numNonZeroValues = value;
                    this.HasData = _numNonZeroValues > 0;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));

            }
        }

        public HistoryData()
        {
            _values = new List<TimeValueNode>();
            _valuesToAdd = new List<TimeValueNode>();
        }

        public HistoryData(string name) : this()
        {
            this.Name = name;
        }
        public HistoryData(string name, TimeSpan duration) : this(name)
        {
            this.Duration = duration;
        }
        #region Methods

        /// <summary>
        /// Only buffers the sample, which ComputePoints won't see until the next UpdateData.
        /// Timestamps may arrive out of order because UpdateData sorts them.
        /// </summary>
        public void AddData(DateTime timeStamp, double value)
        {
            TimeValueNode newNode = new TimeValueNode(timeStamp, value);
            _valuesToAdd.Add(newNode);
            if (value != 0)
            {
                _numNonZeroToAdd++;
            }
        }

        /// <summary>
        /// Empties both the live and pending lists and resets their nonzero counts, so HasData
        /// turns false and listeners are notified if it was true.
        /// </summary>
        public void ClearData()
        {
            _values.Clear();
            this.NonZeroValueCount = 0;

            _valuesToAdd.Clear();
            _numNonZeroToAdd = 0;
        }

        /// <summary>
        /// X is seconds before currentTime and Y is the sample value, and a run of equal Y keeps
        /// only its first and last points. For Y values 5,5,5,7 at 30,20,10,0 seconds ago, the
        /// third 5 overwrites the second, giving (30,5),(10,5),(0,7), which Reverse turns into
        /// (0,7),(10,5),(30,5). Returns an empty array while HasData is false.
        /// </summary>
        public Point[] ComputePoints(DateTime currentTime)
        {
            List<Point> points = new List<Point>();
            if (HasData && points.Count == 0)
            {
                points.Clear();

                // NOTE: total data duration covered may not equal what we have locally
                // since we may be done with a real-time data gathering session, 
                //  so this.Duration may not be correct
                int count = this._values.Count;
                // Always equals points.Count, since it grows only alongside each Add.
                int lineNumber = 0;
                for (int i = 0; i < count; ++i)
                {
                    TimeValueNode node = this._values[i];
                    TimeSpan spanAgo = currentTime - node.TimeStamp;
                    Point pt = new Point(spanAgo.TotalSeconds, node.Value);
                    if (lineNumber >= 2)
                    {
                        // if we have three values all at the same location on y access,
                        // then we can just update the point for the second vertex to use the new x value
                        Point lastPoint1 = points[lineNumber-2];
                        if (lastPoint1.Y == pt.Y)
                        {
                            Point lastPoint2 = points[lineNumber-1];
                            if (lastPoint2.Y == pt.Y)
                            {
                                points[lineNumber - 1] = pt;
                                // we don't increment the line number though
                                continue;
                            }
                        }
                    }
                    points.Add(pt);
                    lineNumber++;
                }
                // reverse the points so that they line up from most recent (left) to older (right)
                points.Reverse();
            }
            return points.ToArray();
        }

        public void UpdateData(DateTime currentTime)
        {
            // Update any new elements
            if (_valuesToAdd.Count > 0)
            {
                _values.AddRange(_valuesToAdd);
                _valuesToAdd.Clear();
                // Sort uses TimeValueNode.CompareTo, leaving the list in ascending timestamp
                // order, which the trimming loop below relies on.
                _values.Sort();
                NonZeroValueCount += _numNonZeroToAdd;
                _numNonZeroToAdd = 0;
            }

            // NOTE: alternatively, could throw away all points > duration, but this
            // impacts notification
            // The list is present in TimeStamp order, so just find the time of the first one
            int count = _values.Count;
            int numNonZeroToRemove = 0;
            int i;
            // Counts the leading samples older than Duration and stops at the first one within it.
            // With Duration 60s and samples 90, 70 and 30 seconds ago, i ends at 2 and the first
            // two are removed. A sample exactly Duration ago is kept, and with the default zero
            // Duration only samples at or after currentTime survive.
            for (i = 0; i < count; ++i)
            {
                TimeValueNode node = _values[i];
                TimeSpan spanAgo = currentTime - node.TimeStamp;
                if (spanAgo <= Duration)
                {
                    break;
                }
                else if(node.Value != 0)
                {
                    numNonZeroToRemove++;
                }
            }
            if (i > 0)
            {
                _values.RemoveRange(0, i);
                // Subtracts only the nonzero removals, so the count still matches the nonzero
                // samples left in _values.
                NonZeroValueCount -= numNonZeroToRemove;
            }
        }
        #endregion

        /// <summary>
        /// Compares by TimeStamp alone; Value plays no part in the ordering.
        /// </summary>
        private class TimeValueNode : IComparable<TimeValueNode>
        {
            public DateTime TimeStamp { get; set; }

            public Double Value { get; set; }

            public TimeValueNode(DateTime timeStamp, double value)
            {
                TimeStamp = timeStamp;
                Value = value;
            }
            #region IComparable<TimeValueNode> Members

            public int CompareTo(TimeValueNode other)
            {
                return TimeStamp.CompareTo(other.TimeStamp);
            }

            #endregion
        }
    }
}
