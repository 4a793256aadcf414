using System.Collections.Generic;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.Core
{
    /// <summary>
    /// Collection de classe Property
    /// </summary>
    public class PropertyCollection : List<Property>
    {
        /// <summary>
        /// Constructeur de la collection
        /// </summary>
        /// <param name="collection"></param>
        public PropertyCollection(IEnumerable<Property> collection) : base(collection) { }

        /// <summary>
        /// Constructeur vide, la collection commence sans aucune Property et se remplit ensuite par
        /// Add.
        /// </summary>
        public PropertyCollection() { } 

    }
}
