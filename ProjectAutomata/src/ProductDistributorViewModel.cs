/*
 * Builds the dispatch rows for a product distributor module: either the buildings in range that
 * supply it (SOURCES) or the buildings it supplies (TARGETS). Every read of dispatches or
 * slotCount recomputes the list. The recompute reuses the DispatchViewModel objects kept in
 * _dispatches. Rows whose target left the range are removed first. Then each in-range building
 * with at least one distributed product refreshes or appends one row, by position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ProductDistributorViewModel : BuildingPanelModuleViewModel<ProductDistributor>
    {
        public enum ContentType : int
        {
            SOURCES,
            TARGETS,
        }

        public ContentType contentType;

        public bool showSources => contentType == ContentType.SOURCES;
        public bool showTargets => !showSources;

        /// <summary>
        /// A getter with side effects: each read runs the full update.
        /// </summary>
        public List<DispatchViewModel> dispatches => UpdateDispatches();

        private List<DispatchViewModel> _dispatches = new List<DispatchViewModel>();

        public int slotCount => dispatches.Count;

        List<DispatchViewModel> UpdateDispatches()
        {
            var distributor = moduleTarget;
            var sources = contentType == ContentType.SOURCES ? distributor.GetSourcesWithinRange() : distributor.GetTargetsWithinRange();
            
            // Walks backwards so that RemoveAt does not shift rows that have not been checked yet.
            for (var i = _dispatches.Count - 1; i >= 0; i--)
            {
                var dispatch = _dispatches[i];
                if (!sources.Contains(dispatch.targetBuilding.GetComponent<RecipeUser>()))
                {
                    _dispatches.RemoveAt(i);
                }
            }
            
            // Counts only sources that contribute a distributed product. For example, with sources
            // A (nothing distributed), B and C, B writes row 0 and C writes row 1.
            var slot = -1;
            for (var i = 0; i < sources.Count; i++)
            {
                var source = sources[i];
                var counted = false;
                // SOURCES reads what the building's current recipe produces; TARGETS reads what it
                // consumes.
                foreach (var product in contentType == ContentType.SOURCES ? source.currentRecipe.result : source.currentRecipe.ingredients)
                {
                    if (!distributor.distributedProducts.Contains(product.definition))
                    {
                        continue;
                    }
                    
                    DispatchViewModel dispatch;
                    if (!counted)
                    {
                        slot++;
                        counted = true;
                    }
                    // Reuses the slot of this source, so several distributed products of
                    // one source write into the same view model and the last one wins.
                    if (slot < _dispatches.Count)
                    {
                        dispatch = _dispatches[slot];
                    }
                    else
                    {
                        dispatch = new DispatchViewModel();
                        _dispatches.Add(dispatch);
                    }
                            
                    // Scales the per-recipe amount by the module count. For example, 2 units with
                    // 3 modules gives 6.
                    var amount = product.amount;
                    if (source.building.moduleOwner)
                    {
                        amount *= source.building.moduleOwner.moduleCount;
                    }

                    dispatch.SetTarget(source.building);
                    dispatch.product = product.definition;
                    dispatch.estimatedAmount = amount;
                    dispatch.estimatedDays = Mathf.RoundToInt(source.currentRecipe.gameDays);
                    dispatch.distance = Mathf.RoundToInt(Tile.Distance(distributor.transform.position, source.transform.position));
                    // For sources the product arrives at the distributor's building; for targets
                    // it goes to the other building.
                    dispatch.destination = contentType == ContentType.SOURCES ? building : source.building;
                  
                }
            }

            // The range list came from ListPool and must not be touched after it is returned here.
            ListPool<RecipeUser>.Return(sources);
            return _dispatches;
        }
    }
}
