/*
 * Shows a bound collection as a row of prefab copies. For each element the base list leaf asks for
 * a representation, and this class supplies a DataBindingListElement instance from a local pool,
 * the global pool or plain instantiation, then hands it the element. Each UpdateLeaf refreshes
 * every row's index from the current collection. When any index changed, it reorders sibling
 * positions, either in source order or sorted by a field of the element.
 */
using ProjectAutomata;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/List Leaf")]
    public class DataBindingListLeaf : DataBindingListLeafBase
    {
        public DataBindingListElement elementPrefab;
        public PrefabPoolInstance pool;
        public bool useGlobalPool;
        public bool clearOnDisable;

        /// <summary>
        /// Editor hook that keeps the prefab's element type in step with the field being listed.
        /// </summary>
        public void OnValidate()
        {
            if (elementPrefab != null && targetField != null && !targetField.IsNull())
            {
                elementPrefab.SetListElementType(listElementType);
            }
        }

        [ContextMenu("Force list element prefab initialization")]
        public void ForceListElementPrefabInit()
        {
            this.elementPrefab.SetListElementType(this.listElementType);
        }

        protected override object CreateRepresentationForElement(object element)
        {
            GameObject go;
            // Sources are tried in order: the local pool, then the global pool if enabled and
            // present, then instantiation. DestroyRepresentation checks the same order when giving
            // rows back.
            if (pool)
            {
                go = pool.RequestInstance(elementPrefab.gameObject);
            }
            else if (useGlobalPool && PrefabPool.instance)
            {
                go = PrefabPool.instance.RequestInstance(elementPrefab.gameObject);
            }
            else
            {
                go = GameObject.Instantiate(this.elementPrefab.gameObject);
            }

            // Passing false keeps the prefab's local layout under this transform. The row is then
            // activated and its scale forced to one.
            go.transform.SetParent(transform, false);
            go.SetActive(true);
            go.transform.localScale = Vector3.one;
            var dblistelement = go.GetComponent<DataBindingListElement>();
            dblistelement.SetTargetObject(element);
            // Leaves inside the new row are updated at once, so it shows its element without
            // waiting for their next interval.
            var dbleafs = dblistelement.GetComponentsInChildren<DataBindingLeaf>();
            foreach (var leaf in dbleafs)
            {
                leaf.ForceUpdate();
            }

            return dblistelement;
        }

        protected override void UpdateLeaf()
        {
            // Whether the base pass reported changed indices is carried into this pass.
            var hasChangedIndices = UpdateListInternal();

            // A null or non-collection value counts as empty, so every remaining row's index
            // becomes -1.
            var targetCollection = (targetObject as System.Collections.ICollection) ?? new object[] { };
            var targetElements = new object[targetCollection.Count];
            targetCollection.CopyTo(targetElements, 0);

            // Each pair maps a source element to its row.
            foreach (var pair in representations)
            {
                var dblistelement = (DataBindingListElement) pair.Value;
                var targetObject = pair.Key;

                var lastKnownIndex = dblistelement.index;
                // This is a reference comparison. For a list going from [a, b] to [a, b, c], a
                // still sits at 0 and b at 1, so both rows are skipped.
                if (lastKnownIndex >= 0 && lastKnownIndex < targetElements.Length &&
                    targetElements[lastKnownIndex] == targetObject)
                {
                    continue;
                }

                // Array.IndexOf finds the element's new slot using Equals. For example, b moving
                // from [a, b] to [b] gets 0.
                var newIndex = System.Array.IndexOf(targetElements, targetObject);
                dblistelement.SetIndex(newIndex);
                hasChangedIndices = true;
            }

            if (hasChangedIndices)
            {
                Reorder();
            }
        }

        protected override void Reorder()
        {
            // NONE order places items directly after the prefab's sibling slot. Example: prefab
            // at 2 puts index 0 at 3.
            if (orderMode == OrderMode.NONE)
            {
                var baseSortingOrder = elementPrefab.transform.GetSiblingIndex() + 1;
                foreach (var pair in representations)
                {
                    var e = (DataBindingListElement) pair.Value;
                    var desiredSortingIndex = baseSortingOrder + e.index;
                    if (desiredSortingIndex != e.transform.GetSiblingIndex())
                    {
                        e.transform.SetSiblingIndex(desiredSortingIndex);
                    }
                }
            }
            else if (elementOrderFieldProperty != null && !elementOrderFieldProperty.IsNull())
            {
                // Rows are sorted by the chosen field of their element, ascending or descending.
                var sortedList = orderMode == OrderMode.ASCENDING
                    ? System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(representations,
                        (e => elementOrderFieldProperty.ExtractValue(e.Key))))
                    : System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(representations,
                        (e => elementOrderFieldProperty.ExtractValue(e.Key))));
                // Sibling positions count up from 0, or down from count - 1 with
                // inverseSiblingIndex. For example, three rows receive 2, 1, 0.
                int currentSortingIndex = inverseSiblingIndex ? sortedList.Count - 1 : 0;
                foreach (var kPair in sortedList)
                {
                    ((DataBindingListElement) kPair.Value).transform.SetSiblingIndex(currentSortingIndex);
                    currentSortingIndex = inverseSiblingIndex ? currentSortingIndex - 1 : currentSortingIndex + 1;
                }
            }
        }

        protected override void DestroyRepresentation(object representation)
        {
            if (pool)
            {
                pool.ReturnInstance(((DataBindingListElement) representation).gameObject,
                    elementPrefab.gameObject);
            }
            else if (useGlobalPool && PrefabPool.instance)
            {
                PrefabPool.instance.ReturnInstance(((DataBindingListElement) representation).gameObject,
                    elementPrefab.gameObject);
            }
            else
            {
                Destroy(((DataBindingListElement) representation).gameObject);
            }
        }

        private void OnDisable()
        {
            // Removes all rows when this leaf is disabled.
            if (clearOnDisable)
            {
                Clear();
            }
        }
    }
}
