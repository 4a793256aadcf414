/*
 * Enumerations for how performance history data and graph scaling are read, plus a delegate that
 * turns a value into a label.
 */
namespace SqlMiM.Common.UserControls.PerfGraph
{
    public enum HistoryDataType
    {
        Shape,
        Path,
        AveragePerSecond,
        Difference
    }

    public enum HistoryGraphType
    {
        Relative,
        FixedMax,
        GraphMax
    }

    public delegate string ValueToLabelHandler(double value);
}
