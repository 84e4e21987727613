/*
 * Drives the AI debug panel as a Unity component. When the world becomes ready it makes one row
 * per AI player and selects the first. Then, each frame while a player is selected, it refreshes
 * research, production, goals and transport for that player. Each section collects its models into
 * a pooled list and sorts them. It then hands them, with a persistent list, a factory and a
 * binder, to ViewModelUtils.SyncViewModels. The list properties are get-only, so the panel always
 * binds to the same list objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiDebugPanelViewModel : MonoBehaviour, IWorldReadyListener
    {
        public List<AiDebugPanelPlayerViewModel> players { get; } = new List<AiDebugPanelPlayerViewModel>();
        public AiPlayer selectedPlayer { get; private set; }
        /// <summary>
        /// Unlock points of the selected player's research, or 0 when there is no selected player,
        /// tech tree or research.
        /// </summary>
        public int freeUnlocks => selectedPlayer?.techTree?.research?.unlockPoints ?? 0;
        public AiDebugPanelUnlockViewModel currentResearch { get; } = new AiDebugPanelUnlockViewModel();
        public List<AiDebugPanelUnlockViewModel> researchedUnlocks { get; } = new List<AiDebugPanelUnlockViewModel>();
        public bool isResearchingAnything => currentResearch.unlock != null;
        public List<AiDebugPanelRegionViewModel> regions { get; } = new List<AiDebugPanelRegionViewModel>();
        public List<AiDebugPanelGoalViewModel> activeGoals { get; } = new List<AiDebugPanelGoalViewModel>();
        public List<AiDebugPanelGoalViewModel> goalsOnHold { get; } = new List<AiDebugPanelGoalViewModel>();
        public List<AiDebugPanelDestinationViewModel> destinations = new List<AiDebugPanelDestinationViewModel>();
        
        /// <summary>
        /// Colours are structs copied into each row when it is created, so changing these fields
        /// later does not recolour existing rows.
        /// </summary>
        public Color playerNormalColor = Color.black;
        public Color playerSelectedColor = Color.green;
        
        /// <summary>
        /// All three production colours default to black, so positive and negative values look
        /// alike until they are set.
        /// </summary>
        public Color noProductionColor = Color.black;
        public Color positiveProductionColor = Color.black;
        public Color negativeProductionColor = Color.black;

        /// <summary>
        /// Selects by reference, so exactly one row ends up selected when viewModel is in players.
        /// viewModel must not be null, because its player is read after the loop.
        /// </summary>
        public void SelectPlayer(AiDebugPanelPlayerViewModel viewModel)
        {
            foreach (var player in players)
            {
                player.selected = (player == viewModel);
            }

            selectedPlayer = viewModel.player;
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Rows are appended without clearing the list, so every call adds a full set of AI player
        /// rows.
        /// </summary>
        private void Initialize()
        {
            foreach (var aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
            {
                players.Add(new AiDebugPanelPlayerViewModel(aiPlayer, playerNormalColor, playerSelectedColor));
            }
            
            // With no AI players nothing is selected, and Update then does nothing.
            if (players.Count > 0)
            {
                SelectPlayer(players[0]);
            }
        }
        
        private void Update()
        {
            // Nothing is refreshed until a player is selected, which also keeps the section
            // updates from reading a null player.
            if (selectedPlayer == null) return;
            
            UpdateResearch();
            UpdateProduction();
            UpdateGoals();
            UpdateTransport();
        }
        
        private void UpdateResearch()
        {
            ITechTreeAgent techTree = selectedPlayer.techTree;
            // A player without a tech tree or research keeps the research rows from the last
            // refresh.
            if (techTree?.research == null) return;
            
            currentResearch.unlock = techTree.research.activeUnlock;
            List<TechTreeUnlock> unlocks = ListPool<TechTreeUnlock>.Get();
            // Lists only unlocks that have an icon and that this player has unlocked; the active
            // research is held separately in currentResearch.
            foreach (TechTreeUnlock unlock in GameData.instance.GetAssets(typeof(TechTreeUnlock)))
            {
                if (unlock.icon.GetValue() != null && techTree.IsUnlocked(unlock))
                {
                    unlocks.Add(unlock);
                }
            }
            
            unlocks.Sort((x, y) => string.Compare(x.unlockName, y.unlockName, StringComparison.OrdinalIgnoreCase));
            ViewModelUtils.SyncViewModels(
                unlocks, researchedUnlocks, 
                x => new AiDebugPanelUnlockViewModel(),
                (x, y) =>
                {
                    y.unlock = x;
                }
            );
            
            ListPool<TechTreeUnlock>.Return(unlocks);
        }
        
        private void UpdateProduction()
        {
            List<Region> regionsToShow = ListPool<Region>.Get();
            foreach (Region region in selectedPlayer.ownedRegions)
            {
                // Regions without a settlement are skipped; the sort below reads settlement names
                // and would fail on a null settlement.
                if (region.settlement == null)
                {
                    continue;
                }
                
                regionsToShow.Add(region);
            }
            
            regionsToShow.Sort((x, y) => string.Compare(x.settlement.settlementName, y.settlement.settlementName, StringComparison.OrdinalIgnoreCase));
            ViewModelUtils.SyncViewModels(
                regionsToShow, regions, 
                model => new AiDebugPanelRegionViewModel(noProductionColor, positiveProductionColor, negativeProductionColor),
                (model, viewModel) =>
                {
                    viewModel.player = selectedPlayer;
                    viewModel.region = model;
                    // The region row rebuilds its product rows inside the binder, so product
                    // figures refresh whenever the binder runs for that region.
                    viewModel.Update();
                }
            );

            ListPool<Region>.Return(regionsToShow);
        }
        
        private void UpdateGoals()
        {
            // The brain state is used without a null check, so the selected AI player must have
            // one.
            BehaviourTreeAiPlayerBrainState brainState = selectedPlayer.GetBehaviourTreeState();
            List<AiProductGoal> goals = ListPool<AiProductGoal>.Get();
            foreach (var goal in brainState.productGoals)
            {
                goals.Add(goal);
            }
            UpdateGoals(goals, activeGoals);
            
            // The same pooled list is cleared and reused for the on-hold goals before being
            // returned once.
            goals.Clear();
            foreach (var goal in brainState.productGoalsOnHold)
            {
                goals.Add(goal);
            }
            UpdateGoals(goals, goalsOnHold);
            
            ListPool<AiProductGoal>.Return(goals);
        }

        private void UpdateGoals(
            List<AiProductGoal> models,
            List<AiDebugPanelGoalViewModel> viewModels
        )
        {
            // Compares y to x to sort in descending order, e.g. urgencies 0.2, 0.9 and 0.5 come
            // out as 0.9, 0.5, 0.2; GetUrgency is recomputed on each comparison.
            models.Sort((x, y) => y.GetUrgency(selectedPlayer).CompareTo(x.GetUrgency(selectedPlayer)));
            ViewModelUtils.SyncViewModels(
                models, viewModels, 
                model => new AiDebugPanelGoalViewModel(),
                (model, viewModel) =>
                {
                    viewModel.player = selectedPlayer;
                    viewModel.goal = model;
                }
            );
        }

        private void UpdateTransport()
        {
            List<ManualDestinationSlot> slots = ListPool<ManualDestinationSlot>.Get();
            foreach (Region region in selectedPlayer.ownedRegions)
            {
                // Regions whose zones are not ready add no slots. Industrial slots are gathered
                // before rural ones, but the sort below decides the final order.
                if (!selectedPlayer.zones.TryGetZonesIfReady(region, out RegionZones zones))
                    continue;
                
                UpdateTransport(zones.industrialZone, slots);
                UpdateTransport(zones.ruralZone, slots);
            }
            
            slots.Sort(CompareDestinations);
            ViewModelUtils.SyncViewModels(
                slots, destinations, 
                model => new AiDebugPanelDestinationViewModel(),
                (model, viewModel) =>
                {
                    viewModel.slot = model;
                }
            );
            
            ListPool<ManualDestinationSlot>.Return(slots);
        }
        
        /// <summary>
        /// Orders by origin settlement name, then origin building name, then product name, each
        /// compared ordinally with case ignored; a later key is used only when all earlier keys
        /// tie.
        /// </summary>
        private int CompareDestinations(ManualDestinationSlot destination, ManualDestinationSlot otherDestination)
        {
            string settlementName = destination.origin.settlement.settlementName;
            string otherSettlementName = otherDestination.origin.settlement.settlementName;
            int result = string.Compare(settlementName, otherSettlementName, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
                return result;
            
            string userName = destination.origin.userName;
            string otherUserName = otherDestination.origin.userName;
            result = string.Compare(userName, otherUserName, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
                return result;
            
            string productName = destination.product.productName;
            string otherProductName = otherDestination.product.productName;
            result = string.Compare(productName, otherProductName, StringComparison.OrdinalIgnoreCase);
            return result;
        }

        private void UpdateTransport(RegionZone zone, List<ManualDestinationSlot> slots)
        {
            foreach (Warehouse warehouse in zone.warehouses)
            {
                foreach (ManualDestinationSlot slot in warehouse.building.manualDestinations.slots)
                {
                    // Only slots with both a product and a destination are listed, because rows
                    // and the comparer read the product and the panel shows both ends.
                    if (slot.product == null)
                        continue;
                    
                    if (slot.destination == null)
                        continue;
                    
                    slots.Add(slot);
                }
            }
        }
        
        #region IWorldReadyListener
        /// <summary>
        /// Builds the player rows whether the world is new or loaded from a savegame.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            Initialize();
        }
        #endregion
    }
}
