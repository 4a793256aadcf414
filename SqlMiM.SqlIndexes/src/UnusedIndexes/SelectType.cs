/*
 * Tells SelectUnselectReverse whether to check, uncheck or flip every database.
 */
namespace SqlMiM.SqlIndexes.UnusedIndexes
{
    public enum SelectType
    {
        SelectAll, UnselectAll, ReverseSelection
    }
}
