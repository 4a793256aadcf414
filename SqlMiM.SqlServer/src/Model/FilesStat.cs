/*
 * A plain data holder for one database's I/O figures: read, write and total counts as 64-bit
 * integers, each paired with a double "Mo" value, plus the database's id and name. Every property
 * only gets or sets its backing field, with no checks or conversions. Nothing here derives TotalIo
 * from Reads and Writes or a "Mo" value from its count, so whoever fills the object must set each
 * one.
 */
using System;
using System.Collections.Generic;
using SqlMiM.Common;
using System.Data.SqlClient;

namespace SqlMiM.SqlServer.Model
{
    public class FilesStat
    {
        private List<Size> allIOMO;
        private List<Size> allIO;

        private Int64 _IOReads;
        private double _IOReadsMo;
        private Int64 _IOWrites;
        private double _IOWritesMo;
        private Int64 _IOTotal;
        private double _IOTotalMo;


        private int _dbid;
        private string _dbName;

        /// <summary>
        /// Holds whatever count was assigned; negative values are not rejected.
        /// </summary>
        public Int64 Reads
        {
            get { return _IOReads; }
            set { _IOReads = value; }
        }

        public double ReadsMo
        {
            get { return _IOReadsMo; }
            set { _IOReadsMo = value; }
        }


        public Int64 Writes
        {
            get { return _IOWrites; }
            set { _IOWrites = value; }
        }

        public double WritesMo
        {
            get { return _IOWritesMo; }
            set { _IOWritesMo = value; }
        }


        /// <summary>
        /// Stored on its own rather than summed from Reads and Writes, so it matches them only if
        /// the caller keeps it that way.
        /// </summary>
        public Int64 TotalIo
        {
            get { return _IOTotal; }
            set { _IOTotal = value; }
        }

        public double TotalIoMo
        {
            get { return _IOTotalMo; }
            set { _IOTotalMo = value; }
        }

        public int DatabaseId
        {
            get { return _dbid; }
            set { _dbid = value; }
        }

        public string DatabaseName
        {
            get { return _dbName; }
            set { _dbName = value; }
        }
    }
}
