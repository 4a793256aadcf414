/*
 * Carries one missing-index suggestion for a database, as mapped from the missing-index query in
 * IndexesService. The database id and name are set by the caller rather than read from the row.
 */
using System;


namespace SqlMiM.SqlIndexes.Model
{
    /// <summary>
    /// This class represent potential indexes candidates.
    /// </summary>
    public class PotentialIndex
    {        
        /// <summary>
        /// Backing value for PotentialPctGainUserImpactLevel, overwritten on each read of that
        /// property.
        /// </summary>
        byte potentialPctGainUserImpactLevel;

        int databaseId;
        string databaseName;
        string databaseSchemaTable;
        /// <summary>
        /// IndexedColumns holds the equality columns followed by the inequality columns, comma
        /// separated. IncludedColumns is null when the row has no included columns.
        /// </summary>
        string indexedColumns;
        string includedColumns;
        long potentialUserSeeks;
        DateTime? potentialLastUserSeek;
        long potentialUserScans;
        DateTime? potentialLastUserScan;
        /// <summary>
        /// Cost times impact times the total of seeks and scans, truncated to a whole number by the
        /// query.
        /// </summary>
        long potentialImpact;
        double potentialReducedAvgUserCost;
        double potentialPctGainUserImpact;


        #region Properties

        public int DatabaseId
        {
            get { return databaseId; }
            set { databaseId = value; }
        }

        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        public string DatabaseSchemaTable
        {
            get { return databaseSchemaTable; }
            set { databaseSchemaTable = value; }
        }
 

        public string IndexedColumns
        {
            get { return indexedColumns; }
            set { indexedColumns = value; }
        }

        public string IncludedColumns
        {
            get { return includedColumns; }
            set { includedColumns = value; }
        }

        public long PotentialUserSeeks
        {
            get { return potentialUserSeeks; }
            set { potentialUserSeeks = value; }
        }

        public DateTime? PotentialLastUserSeek
        {
            get { return potentialLastUserSeek; }
            set { potentialLastUserSeek = value; }
        }

        public long PotentialUserScans
        {
            get { return potentialUserScans; }
            set { potentialUserScans = value; }
        }

        public DateTime? PotentialLastUserScan
        {
            get { return potentialLastUserScan; }
            set { potentialLastUserScan = value; }
        }

        public long PotentialImpact
        {
            get { return potentialImpact; }
            set { potentialImpact = value; }
        }

        public double PotentialReducedAvgUserCost
        {
            get { return potentialReducedAvgUserCost; }
            set { potentialReducedAvgUserCost = value; }
        }

        public double PotentialPctGainUserImpact
        {
            get { return potentialPctGainUserImpact; }
            set { potentialPctGainUserImpact = value; }
        }

        public byte PotentialPctGainUserImpactLevel
        {
            get 
            {
                // The level is computed from PotentialReducedAvgUserCost and runs in reverse
                // order. Up to 30 gives 3, above 30 up to 60 gives 2, and above 60 gives 1; for
                // example, a value of 12.5 gives 3 and 75 gives 1.
                if (this.PotentialReducedAvgUserCost <= 30)
                    this.potentialPctGainUserImpactLevel = 3;
                else if (this.PotentialReducedAvgUserCost > 30 && this.PotentialReducedAvgUserCost <= 60)
                    this.potentialPctGainUserImpactLevel = 2;
                else
                    this.potentialPctGainUserImpactLevel = 1;

                return this.potentialPctGainUserImpactLevel;
            }
        }

        #endregion

    }
}
