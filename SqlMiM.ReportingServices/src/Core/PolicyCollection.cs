/*
 * Names a list of Policy items, built either empty or as a copy of an existing sequence.
 */
using System.Collections.Generic;
using SqlMiM.ReportingServices.SqlRs;

namespace SqlMiM.ReportingServices.Core {
    public class PolicyCollection : List<Policy> {
        public PolicyCollection(IEnumerable<Policy> collection) : base(collection) { }
        public PolicyCollection() { }
    }
}
