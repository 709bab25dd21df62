
/*
 * Exposes the array of items a list view currently shows.
 */
namespace PeldaRia.UI.ListView
{
    public interface IListView
    {
        UIListViewItem[] VisibleItems { get; }
    }
}
