/*
 * View model for one tech tree grid cell. It wraps an unlock and derives display state from the
 * active player's tech tree agent and its research state, both looked up again on every property
 * read. Setting unlock to a new value rebuilds the ingredient list, and Research enqueues the
 * unlock when the research state allows it.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeUnlockUIViewModel
    {
        private readonly List<ProductDefinition> _ingredients = new List<ProductDefinition>();

        private TechTreeUnlock _unlock;

        public TechTreeUnlock unlock
        {
            get => _unlock;
            set
            {
                if (_unlock != value)
                {
                    _unlock = value;
                    // Only a change rebuilds the ingredients; assigning the same unlock again
                    // keeps the list.
                    UpdateIngredients();
                }
            }
        }

        public SVGAsset icon;

        public bool empty => !unlock;
        /// <summary>
        /// Exactly one of empty, researching, locked and unlocked holds. researching outranks the
        /// agent's unlock check, and unlocked means the agent reports the unlock as unlocked.
        /// </summary>
        public bool locked => !empty && !researching && !agent.IsUnlocked(unlock);
        public bool unlocked => !empty && !researching && !locked;
        public bool isTease => unlock && unlock.isTeaser;
        public bool researching => !empty && TechTreeAgentResearchState.IsEnqueuedForResearch(unlock);
        public bool hasInitialCost => false;
        public string totalCost => Currency.ToString(empty ? 0f : TechTreeAgentResearchState.GetResearchCost(unlock));
        /// <summary>
        /// Rounded up, so 12.2 becomes 13.
        /// </summary>
        public int researchTime => Mathf.CeilToInt(empty ? 0f : TechTreeAgentResearchState.GetResearchTime(unlock));
        public float researchProgress => empty ? 0f : TechTreeAgentResearchState.GetResearchProgress(unlock);
        public bool canBeUnlockedWithPoints => TechTreeAgentResearchState.unlockPoints > 0 && unlock && TechTreeAgentResearchState.CanUnlockWithPoints(unlock);
        /// <summary>
        /// Never true while canBeUnlockedWithPoints is, so points take precedence over research.
        /// </summary>
        public bool canBeResearched => unlock && !canBeUnlockedWithPoints && TechTreeAgentResearchState.CanResearchUnlock(unlock);
        public bool lockedByDemoMode => !unlockedByDefault && unlock && unlock.isTeaser == false && Player.activeActor.techTree.LockedByDemoMode(unlock);
        public bool unlockedByDefault => unlock && unlock.unlockedByDefault;

        public List<ProductDefinition> ingredients => _ingredients;
        public bool hasRequirements => ingredients.Count > 0;

        public string unlockName;
        public string unlockDescription;

        public bool isSearchResult { get; set; }

        private ITechTreeAgent agent => Player.activeActor.techTree;
        /// <summary>
        /// Named after its type, so the TechTreeAgentResearchState calls above are instance calls
        /// on the active agent's research state.
        /// </summary>
        private TechTreeAgentResearchState TechTreeAgentResearchState => agent.research;

        public void Research()
        {
            if (empty)
            {
                return;
            }

            if (!TechTreeAgentResearchState.CanResearchUnlock(unlock))
            {
                return;
            }
            TechTreeAgentResearchState.ResearchUnlock(unlock);
        }

        private void UpdateIngredients()
        {
            _ingredients.Clear();

            // we only want to show recipe unlock ingredients
            if (!(_unlock is TechTreeRecipeUnlock techTreeRecipeUnlock) || !techTreeRecipeUnlock)
            {
                return;
            }

            // An ingredient used by several recipes, or twice in one, is added once per use.
            foreach (Recipe recipe in techTreeRecipeUnlock.recipes)
            {
                foreach (Product ingredient in recipe.ingredients)
                {
                    _ingredients.Add(ingredient.definition);
                }
            }
        }
    }
}
