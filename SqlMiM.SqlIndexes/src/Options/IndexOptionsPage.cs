/*
 * Options page that edits three index settings stored in a ConfigurationObject. The host must call
 * Load first. Reading Content then builds the IndexOptions control and its view model from the
 * stored values, or from their defaults when unset. Commit writes back only the values that
 * changed, and Cancel writes nothing; both drop the control and view model, so the next Content
 * read starts again from configuration.
 */
using SqlMiM.Common.Interfaces;
using SqlMiM.Common.Framework.Configuration;
using System.Windows;
using System.Windows.Controls;


namespace SqlMiM.SqlIndexes.Options
{
    /// <summary>
    /// Custom options page for IndexOptions function
    /// </summary>
    public class IndexOptionsPage : IOptionsPage
    {
        /// <summary>
        /// NAME is the configuration key IndexesService and the index pages read these settings
        /// from.
        /// </summary>
        public const string NAME = "IndexOptionsPage";
        /// <summary>
        /// Fragmentation threshold in percent; the query keeps only indexes strictly above it. It
        /// is stored as a byte and readers unbox it with (byte), so it must stay that type.
        /// </summary>
        public const byte AVG_PCT_FRAG_DEFAULT_VALUE = 15;
        public const string AVG_PCT_FRAG_PROPERTY = "AvgPercentFragmentation";
        /// <summary>
        /// Written from the view model's IsSystemDatabasesEnabled flag.
        /// </summary>
        public const bool GET_SYSTEM_TABLES_DEFAULT_VALUE = false;
        public const string GET_SYSTEM_TABLES_PROPERTY = "GetSystemTables";
        /// <summary>
        /// Becomes the TOP count in the fragmentation query's inner selection of the largest
        /// indexes.
        /// </summary>
        public const int MAX_INDEX_COUNT_DEFAULT_VALUE = 1000;
        public const string MAX_INDEX_COUNT_PROPERTY = "MaxIndexCount";

        IndexOptions optionControl;
        ViewModel optionViewModel;
        ConfigurationObject configurationObject;

        public IndexOptionsPage()
        {
        }
        
        public void Cancel()
        {
            // Discards the edited view model and control without saving; the next Content read
            // rebuilds them from configuration.
            if (this.optionViewModel != null)
            {
                this.optionViewModel = null;
                this.optionControl = null;
            }
        }

        public void Commit()
        {
            // There is nothing to save when Content was never read, because no view model exists.
            if (this.optionControl == null)
                return;

            byte averageFragmentationInPercent = this.optionViewModel.AvgPercentFragmentation;
            // Each setting is written only when it differs from the stored value, or from the
            // default when nothing is stored.
            byte configuredAvgFragInPercent = (byte)this.configurationObject.GetProperty(AVG_PCT_FRAG_PROPERTY, AVG_PCT_FRAG_DEFAULT_VALUE);
            if (averageFragmentationInPercent != configuredAvgFragInPercent)
                this.configurationObject.SetProperty(AVG_PCT_FRAG_PROPERTY, averageFragmentationInPercent);

            bool getSystemTables = this.optionViewModel.IsSystemDatabasesEnabled;
            bool configuredGetSystemTables = (bool)this.configurationObject.GetProperty(GET_SYSTEM_TABLES_PROPERTY, GET_SYSTEM_TABLES_DEFAULT_VALUE);
            if (getSystemTables != configuredGetSystemTables)
                this.configurationObject.SetProperty(GET_SYSTEM_TABLES_PROPERTY, getSystemTables);

            int maxIndexCount = this.optionViewModel.MaxIndexes;
            int configuredMaxIndexCount = (int)this.configurationObject.GetProperty(MAX_INDEX_COUNT_PROPERTY, MAX_INDEX_COUNT_DEFAULT_VALUE);
            if (maxIndexCount != configuredMaxIndexCount)
                this.configurationObject.SetProperty(MAX_INDEX_COUNT_PROPERTY, maxIndexCount);

            // Dropping the UI objects makes the next Content read reload from the saved
            // configuration.
            this.optionViewModel = null;
            this.optionControl = null;
        }

        public void Load(ConfigurationObject value)
        {
            this.configurationObject = value;
        }

        public object Content
        {
            get
            {
                // The control is built once per edit session and reused until Commit or Cancel.
                // configurationObject must already have been set by Load.
                if (this.optionControl == null)
                {
                    this.optionControl = new IndexOptions();
                    this.optionViewModel = new ViewModel();

                    byte avgPercentFragmentation = (byte)this.configurationObject.GetProperty(AVG_PCT_FRAG_PROPERTY, AVG_PCT_FRAG_DEFAULT_VALUE);
                    bool getSystemTables = (bool)this.configurationObject.GetProperty(GET_SYSTEM_TABLES_PROPERTY, GET_SYSTEM_TABLES_DEFAULT_VALUE);
                    int  maxIndexes = (int)this.configurationObject.GetProperty(MAX_INDEX_COUNT_PROPERTY, MAX_INDEX_COUNT_DEFAULT_VALUE);

                    this.optionViewModel.AvgPercentFragmentation = avgPercentFragmentation;
                    this.optionViewModel.IsSystemDatabasesEnabled = getSystemTables;
                    this.optionViewModel.MaxIndexes = maxIndexes;
                    
                    this.optionControl.DataContext = this.optionViewModel;
                }

                return this.optionControl;
            }
        }

        public string Name
        {
            get { return "Fragmented Indexes"; }
        }

        public string Title
        {
            get { return "Fragmented Indexes"; }
        }
    }


}
