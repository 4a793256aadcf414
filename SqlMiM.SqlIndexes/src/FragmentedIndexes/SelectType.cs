/*
 * Three bulk selection actions: select all, unselect all, reverse.
 */
namespace SqlMiM.SqlIndexes.FragmentedIndexes
{
    public enum SelectType
    {
        SelectAll, UnselectAll, ReverseSelection
    }
}
