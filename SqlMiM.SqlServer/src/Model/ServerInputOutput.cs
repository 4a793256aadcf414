/*
 * Carries read, write and total I/O counts for one named database as settable properties with no
 * checks.
 */
namespace SqlMiM.SqlServer.Model
{
    public class ServerInputOutput
    {
        private string _databaseName;
        private long _totalReads;
        private long _totalWrites;
        /// <summary>
        /// TotalIO is stored on its own, not computed from TotalReads plus TotalWrites, so it holds
        /// whatever the caller sets.
        /// </summary>
        private long _totalIO;

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public long TotalReads
        {
            get { return _totalReads; }
            set { _totalReads = value; }
        }

        public long TotalWrites
        {
            get { return _totalWrites; }
            set { _totalWrites = value; }
        }

        public long TotalIO
        {
            get { return _totalIO; }
            set { _totalIO = value; }
        }
    }
}
