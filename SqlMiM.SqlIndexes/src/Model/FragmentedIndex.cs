/*
 * Holds one index's fragmentation and usage figures on top of the base Index fields, as filled by
 * IndexesService.GetFragmentedIndexes.
 */
using System;

namespace SqlMiM.SqlIndexes.Model
{
    /// <summary>
    /// Class that represent a physic index according to informations informations about his fragmentation.
    /// </summary>
    public class FragmentedIndex : SqlMiM.Common.Model.Index
    {
        byte fragmentation_level;
        double avg_fragmentation_in_percent;
        /// <summary>
        /// Holds whole megabytes from the query's integer size column, even though the field is
        /// typed double.
        /// </summary>
        double size;
        int rows;
        long page_count;
        long user_seeks;
        long user_scans;
        DateTime? last_user_seek;
        DateTime? last_user_scan;
        DateTime? last_user_update;

        public FragmentedIndex()
        {
        }
       
        #region Properties

        public double Avg_fragmentation_in_percent
        {
            get { return avg_fragmentation_in_percent; }
            set { avg_fragmentation_in_percent = value; }
        }

        public byte Fragmentation_level
        {
            get
            {
                // The level is recomputed on every read from the current percentage. Up to 30
                // gives 1, above 30 up to 60 gives 2, and above 60 gives 3; for example, 45.2
                // gives 2 and 80 gives 3. The backing field only keeps the last result.
                if (this.avg_fragmentation_in_percent <= 30)
                    this.fragmentation_level = 1;
                else if (this.avg_fragmentation_in_percent > 30 && this.avg_fragmentation_in_percent <= 60)
                    this.fragmentation_level = 2;
                else
                    this.fragmentation_level = 3;
                    
                return this.fragmentation_level;
            }
        }

        public double Size
        {
            get { return size; }
            set { size = value; }
        }

        public int Rows
        {
            get { return rows; }
            set { rows = value; }
        }

        public long Page_count
        {
            get { return page_count; }
            set { page_count = value; }
        }

        public long User_seeks
        {
            get { return user_seeks; }
            set { user_seeks = value; }
        }

        public long User_scans
        {
            get { return user_scans; }
            set { user_scans = value; }
        }

        public DateTime? Last_user_seek
        {
            get { return last_user_seek; }
            set { last_user_seek = value; }
        }

        public DateTime? Last_user_scan
        {
            get { return last_user_scan; }
            set { last_user_scan = value; }
        }

        public DateTime? Last_user_update
        {
            get { return last_user_update; }
            set { last_user_update = value; }
        }

        #endregion

    }
}
