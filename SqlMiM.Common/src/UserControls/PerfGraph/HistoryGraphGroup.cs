using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace SqlMiM.Common.UserControls.PerfGraph
{
    /// <summary>
    /// Group membership is owned by HistoryGraph.Group. Add and Remove go through that setter,
    /// which is expected to call SwitchGroup, so Children is never edited directly from outside.
    /// </summary>
    public class HistoryGraphGroup : DispatcherObject, ICollection<HistoryGraph>, IEnumerable<HistoryGraph>
    {

        public HistoryGraphGroup() : this(TimeSpan.FromSeconds(1)) { }

        public HistoryGraphGroup(TimeSpan updateInterval)
        {
            // The timer is created stopped on this object's dispatcher, so ticks run on the UI
            // thread. Start only begins once at least one graph has joined.
            this.UpdateTimer = new DispatcherTimer(updateInterval, DispatcherPriority.Normal, this.UpdateData, this.Dispatcher);
            this.UpdateTimer.IsEnabled = false;

            this.Children = new List<HistoryGraph>();
        }
        public void Add(HistoryGraph item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Setting Group is what adds the item. Adding it to Children here as well would put it
            // in the list twice.
            item.Group = this;
        }

        public void Clear()
        {
            this.Pause();

            while (this.Children.Count > 0)
            {
                // Each reassignment takes Children[0] out of this list by way of SwitchGroup, so
                // the loop ends. Each graph gets its own fresh group with the same interval.
                this.Children[0].Group = new HistoryGraphGroup(this.UpdateInterval);
            }
        }

        public void ClearData()
        {
            this.ClearData(false);
        }

        public void ClearData(bool removeHistoryData)
        {
            for (int i = 0; i < this.Children.Count; ++i)
            {
                this.Children[i].ClearData(removeHistoryData);
            }
        }

        public bool Contains(HistoryGraph item)
        {
            return this.Children.Contains(item);
        }

        public void CopyTo(HistoryGraph[] array, int arrayIndex)
        {
            this.Children.CopyTo(array, arrayIndex);
        }

        public void Pause()
        {
            if (this.UpdateTimer.IsEnabled)
            {
                this.UpdateTimer.Stop();
            }
        }

        public bool Remove(HistoryGraph item)
        {
            bool removed = false;

            if (this.Contains(item))
            {
                // A removed graph is never left without a group. It moves to a new, stopped group.
                item.Group = new HistoryGraphGroup(this.UpdateInterval);
                removed = true;
            }

            return removed;
        }

        public void Start()
        {
            if (!this.UpdateTimer.IsEnabled && this.Children.Count > 0)
            {
                this.UpdateTimer.Start();
            }
        }

        public void Stop()
        {
            this.Pause();
            // Stop clears the history and sets HasUpdated back to false, so the next tick starts a
            // new timeline. Pause keeps both.
            this.ClearData(true);

            for (int i = 0; i < this.Children.Count; ++i)
            {
                this.Children[i].StopRunning();
            }

            this.HasUpdated = false;
        }

        internal void SwitchGroup(HistoryGraph historyGraph)
        {
            if (historyGraph == null)
            {
                throw new ArgumentNullException("historyGraph");
            }

            HistoryGraphGroup oldGroup = historyGraph.Group;

            if (object.ReferenceEquals(oldGroup, this))
            {
                // do not switch the group for a child into the same group as it before because
                // that will cause random glitches depending on where the child was in its update
                // interval when the switch happened
                return;
            }

            if (oldGroup != null)
            {
                if (!oldGroup.Children.Remove(historyGraph))
                {
                    throw new ArgumentException("'oldGroup' did not contain the specified HistoryGraph");
                }

                // manage the pausing and stopping of the old group
                if (oldGroup.Count == 0)
                {
                    // if the group is empty we can just pause it
                    oldGroup.Pause();
                }
            }

            // move the child to the new group
            this.Children.Add(historyGraph);

            // manage the starting and stopping of the new group
            if (this.HasUpdated)
            {
                // if the new group is updating, make sure the new child's timer starts ticking
                historyGraph.StartRunning(this.FirstUpdate);
            }
            else if (!this.UpdateTimer.IsEnabled)
            {
                // if the new group is stopped, make sure the new child's timer is stopped
                historyGraph.StopRunning();
            }
        }

        IEnumerator<HistoryGraph> IEnumerable<HistoryGraph>.GetEnumerator()
        {
            return this.Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Children.GetEnumerator();
        }

        private void UpdateData(object sender, EventArgs e)
        {
            // setting IsEnabled = false if the timer gets disabled in Tick handler
            this.UpdateTimer.Stop();

            if (!this.HasUpdated)
            {
                // The first time we update we set these members rather than incrementing them
                this.FirstUpdate = DateTime.UtcNow;

                // this is slightly inaccurate since we've already spent some time outside UpdateData(),
                // but it's not significant enough to worry me about it
                this.LastUpdate = this.FirstUpdate;
                this.HasUpdated = true;

                for (int i = 0; i < this.Children.Count; ++i)
                {
                    this.Children[i].StartRunning(this.FirstUpdate);
                }
            }
            else
            {
                // Interval may be smaller than the accurate amount of time that elapsed since we started, due to timer drift.
                // To compensate automatically, we just normalize up to whatever multiple of Interval has elapsed, and we'll
                // notice in one of the next ticks if we're now far enough out-of-whack that we need to skip a Data sample.

                TimeSpan elapsedSinceLastUpdate = DateTime.UtcNow - this.LastUpdate;
                // Integer division floors, so LastUpdate moves forward only by whole intervals.
                // For example, with a 1 s interval and 2.3 s elapsed, LastUpdate moves 2 s and the
                // 0.3 s carries over.
                long elapsedIntervals = elapsedSinceLastUpdate.Ticks / this.UpdateInterval.Ticks;
                this.LastUpdate = this.LastUpdate + TimeSpan.FromTicks(this.UpdateInterval.Ticks * elapsedIntervals);
            }

            for (int i = 0; i < this.Children.Count; ++i)
            {
                this.Children[i].UpdateData(this.LastUpdate);
            }

            this.UpdateTimer.Start();
        }

        private List<HistoryGraph> Children { get; set; }

        public int Count
        {
            get { return Children.Count; }
        }

        private DateTime FirstUpdate { get; set; }

        private bool HasUpdated { get; set; }

        private DateTime LastUpdate { get; set; }

        bool ICollection<HistoryGraph>.IsReadOnly
        {
            get { return false; }
        }

        public TimeSpan UpdateInterval
        {
            // Changing the interval takes effect on the timer directly. Existing children are not
            // told about it.
            get { return this.UpdateTimer.Interval; }
            set { this.UpdateTimer.Interval = value; }
        }

        private DispatcherTimer UpdateTimer { get; set; }
    }
}
