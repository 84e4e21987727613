using UnityEngine;

namespace RuntimeInspectorNamespace
{
    /// <summary>
    /// Supplies items to a recycled list view.
    /// </summary>
    public interface IListViewAdapter
    {
        /// <summary> Gives the item count </summary>
        int Count { get; }

        /// <summary> Gets the height of an item </summary>
        float ItemHeight { get; }

        /// <summary> Returns an initialized RecycledListItem according to the RecycledListItem that was passed as prefab </summary>
        RecycledListItem CreateItem(Transform parent);

        /// <summary> Sets the data for the RecycledListItem at the given index </summary>
        void SetItemContent(RecycledListItem item);

        /// <summary> Called when the RecycledListItem at given index is clicked </summary>
        void OnItemClicked(RecycledListItem item);
    }
}
