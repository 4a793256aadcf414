/*
 * Holds a filegroup's name, owning database, data files and space figures as plain settable
 * properties with no logic linking them, so whoever fills it must keep related values consistent.
 */
using System.Collections.Generic;

namespace SqlMiM.SqlServer.Model
{
    public class FileGroup
    {
        /// <summary>
        /// Starts DataFiles as an empty list so files can be added at once, though the setter still
        /// accepts null.
        /// </summary>
        public FileGroup()
        {
            DataFiles = new List<DataFile>();
        }
    	List<DataFile> dataFiles;
    	public List<DataFile> DataFiles
    	{
    		get { return dataFiles; }
			set { dataFiles = value; }
    	}
		string fileGroupName;
		public string FileGroupName
		{
    		get { return fileGroupName; }
    		set { fileGroupName = value; }
    	}
		string databaseName;
    	public string DatabaseName
    	{
    		get { return databaseName; }
    		set { databaseName = value; }
    	}
        /// <summary>
        /// Stored apart from DataFiles, so it does not follow DataFiles.Count unless set to match.
        /// </summary>
        int filesCount;
		public int FilesCount
    	{
    		get { return filesCount; }
    		set { filesCount = value; }
    	}
    	double spaceUsed;
    	public double SpaceUsed
    	{
    		get { return spaceUsed; }
    		set { spaceUsed = value; }
    	}
    	double currentSize;
    	public double CurrentSize
    	{
    		get { return currentSize; }
    		set { currentSize = value; }
    	}
    	double freeSpace;
    	public double FreeSpace
    	{
    		get { return freeSpace; }
    		set { freeSpace = value; }
    	}
    	/// <summary>
    	/// Neither this nor PercentFreeSpaceText is computed from FreeSpace or CurrentSize; each is
    	/// assigned on its own.
    	/// </summary>
    	float percentFreeSpace;
    	public float PercentFreeSpace
    	{
    		get { return percentFreeSpace; }
    		set { percentFreeSpace = value; }
    	}
    	string percentFreeSpaceText;
    	public string PercentFreeSpaceText
    	{
    		get { return percentFreeSpaceText; }
    		set { percentFreeSpaceText = value; }
    	}
    }
}
