using System;


namespace SqlMiM.SqlIndexes.Model
{
    /// <summary>
    /// This class represent unused indexes detected
    /// </summary>
    public class UnusedIndex : SqlMiM.Common.Model.Index
    {
        /// <summary>
        /// Adds no fields; IndexesService fills the base Index fields through FillFromReader.
        /// </summary>
        public UnusedIndex()
        {

        }
    }
}
