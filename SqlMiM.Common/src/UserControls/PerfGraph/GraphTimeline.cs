using System.Windows.Controls;

namespace SqlMiM.Common.UserControls.PerfGraph
{
    /// <summary>
    /// An axis of a HistoryGraph; HashLabelConverter turns its values into label text.
    /// </summary>
    public class GraphTimeline : Control
    {
        public ValueToLabelHandler HashLabelConverter { get; set; }
    }
}
