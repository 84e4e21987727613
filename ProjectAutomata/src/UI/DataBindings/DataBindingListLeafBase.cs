/*
 * Keeps one representation per element of a bound collection in step with that collection.
 * Subclasses decide what a representation is, how it is destroyed and how the set is ordered. On
 * each leaf update, the target may be filtered through filterRoot and filterComparator, and null
 * elements are dropped. New elements then get representations and elements that have gone have
 * theirs destroyed. Reorder runs only when something was added or removed. The
 * element-to-representation map comes from DictionaryPool and is swapped for a fresh pooled map on
 * every pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.DataBindings {

    public abstract class DataBindingListLeafBase : DataBindingLeaf {
        public enum OrderMode {
            NONE, ASCENDING, DESCENDING
        }

        public OrderMode orderMode;
        public SerializableFieldPropertyInfo elementOrderFieldProperty;
        public bool inverseSiblingIndex;

        public bool isFiltered;
        public DataBindingComparator filterComparator;
        public DataBindingListFilterRoot filterRoot;

        /// <summary>
        /// Invoked after an update that added or removed a representation, and by ForceReorder.
        /// </summary>
        protected abstract void Reorder();
        /// <summary>
        /// Invoked once for each non-null element that has no entry in representations yet; the
        /// result is stored as that element's value.
        /// </summary>
        protected abstract object CreateRepresentationForElement(object element);
        /// <summary>
        /// Invoked when an element leaves the collection, when the target is not a collection, and
        /// by Clear.
        /// </summary>
        protected abstract void DestroyRepresentation(object representation);

        /// <summary>
        /// Gives the filter root a back reference to this leaf; with no filter root it does
        /// nothing.
        /// </summary>
        public void InitializeFilterRoot() {
            if(filterRoot == null) return;
            filterRoot.listLeaf = this;
        }

        public Type listElementType {
            get {
                if(targetField == null || targetField.IsNull()) return null;
                // Uses the type argument of the first ICollection<T> the target type implements;
                // for example, List<int> yields int. First throws if the type implements none, and
                // AcceptsType admits only types that do.
                return targetField.fieldPropertyType.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)).First().GetGenericArguments()[0];
            }
        }

        /// <summary>
        /// Maps each collection element to the representation created for it; keys are compared by
        /// the elements' own equality.
        /// </summary>
        public Dictionary<object, object> representations { get; private set; }

        public override void Awake() {
            InitializeFilterRoot();
            base.Awake();
        }

        protected override void UpdateLeaf() {
            var updateReorder = UpdateListInternal();

            if(updateReorder)
                Reorder();
        }

        protected bool UpdateListInternal() {
            // Taken lazily from the pool on the first update.
            if(representations == null)
                representations = DictionaryPool<object, object>.Get();

            var collection = targetObject as ICollection;
            if(collection == null) {
                // Iterates over a copy of the keys because entries are removed inside the loop.
                foreach(var element in representations.Keys.ToArray()) {
                    DestroyRepresentation(representations[element]);
                    representations.Remove(element);
                }
                return false;
            }

            if(isFiltered) {
                if(filterRoot == null) {
                    Debug.LogError("List leaf filter root is null!", this);
                    return false;
                }
                if(filterComparator == null) {
                    Debug.LogError("List leaf filter comparator is null!", this);
                    return false;
                }

                // Each element in turn is assigned to the shared filter root, the root's cache is
                // refreshed, and the comparator's cached value is read as a bool. ToList runs this
                // once per element right away, so the shared root is not left to deferred
                // evaluation.
                collection = collection.Cast<object>().Where(obj => {
                    filterRoot.currentObject = obj;
                    filterRoot.ForceCacheRefresh();

                    var isFiltered = (bool)filterComparator.cachedObject;

                    return isFiltered;
                }).ToList();
            }

            // Dictionary keys cannot be null, so null elements are removed before any lookup.
            collection = collection.Cast<object>().Where(obj => obj != null).ToList();

            var updated = false;
            // An element that appears twice gets only one representation, because its second
            // occurrence is already a key.
            foreach(var element in collection) {
                if(!representations.ContainsKey(element)) {
                    representations.Add(element, CreateRepresentationForElement(element));

                    updated = true;
                }
            }

            var elements = collection.Cast<object>().ToList();

            // For example, with map {A, B} and collection [B, C], C was created above, A is
            // destroyed below, B and C move to the new map, and the method returns true.
            var newrepresentations = DictionaryPool<object, object>.Get();
            foreach(var pair in representations) {
                if(elements.Contains(pair.Key)) {
                    elements.Remove(pair.Key);
                    newrepresentations.Add(pair.Key, pair.Value);
                } else {
                    DestroyRepresentation(pair.Value);
                    updated = true;
                }
            }

            // The old map goes back to the pool only after its surviving entries have been copied.
            DictionaryPool<object, object>.Return(representations);
            representations = newrepresentations;

            return updated;
        }

        public void ForceReorder() {
            Reorder();
        }

        public virtual IEnumerable<SerializableFieldPropertyInfo> GetElementOrderFieldProperties() {
            if(listElementType == null) return new SerializableFieldPropertyInfo[0];
            // Offers the element type's public fields and properties as ordering candidates; Union
            // drops any duplicates.
            return listElementType.GetFields().Select(SerializableFieldPropertyInfo.Get).Union(listElementType.GetProperties().Select(SerializableFieldPropertyInfo.Get));
        }

        public override bool AcceptsType(Type type) {
            // Only types implementing ICollection<T> are accepted, which listElementType depends
            // on.
            if(type != null)
                return Utils.Any(type.GetInterfaces(), x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
            return false;
        }

        /// <summary>
        /// Destroys every representation but keeps the emptied dictionary for reuse.
        /// </summary>
        public void Clear() {
            if(representations == null) return;
            foreach(var representation in representations.Values) {
                DestroyRepresentation(representation);
            }
            representations.Clear();
        }
    }
}
