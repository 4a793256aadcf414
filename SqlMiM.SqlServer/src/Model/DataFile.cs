/*
 * Holds the settings and space figures of one database file as plain settable properties. Callers
 * fill it after construction with the empty constructor, and each setter stores its value without
 * checks.
 */
namespace SqlMiM.SqlServer.Model
{
    public class DataFile
    {
        public DataFile()
        {

        }

        /// <summary>
        /// The explicit byte values mean a byte cast to FileType gives Rows for 0 and Log for 1,
        /// while any other byte casts to an unnamed FileType without error.
        /// </summary>
        public enum FileType : byte
        {
            Rows = 0,
            Log = 1
        }

        /// <summary>
        /// A new instance reports Rows until Type is set, because Rows is the enum's zero value.
        /// </summary>
        private FileType _type;

        public FileType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// FreeSpace, MaxSize, Size and UsedSpace are stored separately, and nothing here checks
        /// that they add up.
        /// </summary>
        private double _freeSpace;

        public double FreeSpace
        {
            get { return _freeSpace; }
            set { _freeSpace = value; }
        }

        private double _maxSize;

        public double MaxSize
        {
            get { return _maxSize; }
            set { _maxSize = value; }
        }

        private double _size;

        public double Size
        {
            get { return _size; }
            set { _size = value; }
        }

        private double _usedSpace;

        public double UsedSpace
        {
            get { return _usedSpace; }
            set { _usedSpace = value; }
        }

        private string _fileName;

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private string _logicalName;

        public string LogicalName
        {
            get { return _logicalName; }
            set { _logicalName = value; }
        }

        private double _growth;

        public double Growth
        {
            get { return _growth; }
            set { _growth = value; }
        }
    }
}
