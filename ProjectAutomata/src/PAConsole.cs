/*
 * Registers the game's developer console commands and flags cheat use. Start hooks
 * Console.executingCommand so each command the console reports is dispatched as an
 * ExecutingConsoleCommandEvent through the EventDispatcher, and this component receives that event
 * itself. Any command not starting with the iworkedhard name disables achievements and sets the
 * usedCheats flags on the end-game and scenario managers. Each registered command forwards to a
 * handler that calls a game manager or singleton, mostly logging or returning quietly on bad
 * input. Awake also mirrors every Unity log message into the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign;
using DevConsole;
using UI;
using UnityEngine;
using Console = DevConsole.Console;

namespace ProjectAutomata
{
    public class PAConsole : MonoBehaviour
    {
        /// <summary>
        /// Commands whose text starts with any entry here, ignoring case, are not treated as
        /// cheats. Only the iworkedhard command is listed, so running it leaves achievements
        /// enabled.
        /// </summary>
        private static readonly string[] NonCheatCommandNames = new[] { IWorkedHardCommandName };
        private const string IWorkedHardCommandName = "iworkedhard";

        public GameObject tilePosDebugGameObject;
        public GameObject pathfindingQueryDebugger;
        public AiDebugPanelViewModel aiDebugPanel;
        public Achievement iWorkedHardAchievement;

        /// <summary>
        /// These hold the locked camera's original zoom limits and step. Farout saves them when
        /// entering far-out mode and writes them back when leaving it; isFarout records which of
        /// the two states is current.
        /// </summary>
        private float minZoomCache;
        private float maxZoomCache;
        private float zoomStepCache;
        private bool isFarout;

        private void Start()
        {
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<ExecutingConsoleCommandEvent>(this, OnExecutingConsoleCommand);
            // Console invokes this delegate with the command text, and it is republished as an
            // ExecutingConsoleCommandEvent for every receiver, including this component.
            Console.executingCommand = command => ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ExecutingConsoleCommandEvent(command));
            RegisterCommands();
        }

        private void OnDestroy()
        {
            // The dispatcher may already be destroyed when this component is torn down, so the
            // receiver is removed only if it still exists.
            if (ManagerBehaviour<EventDispatcher>.instance != null)
            {
                ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<ExecutingConsoleCommandEvent>(this);
            }
        }

        private void OnExecutingConsoleCommand(ExecutingConsoleCommandEvent e)
        {
            if (IsCheatCommand(e.command))
            {
                OnExecutingCheatCommand();
            }
        }

        /// <summary>
        /// Each manager is null-checked separately, so a missing one is skipped while the others
        /// are still flagged. Nothing here re-enables achievements or clears the flags.
        /// </summary>
        private void OnExecutingCheatCommand()
        {
            if (AchievementManager.instance != null)
            {
                AchievementManager.instance.achievementsEnabled = false;
            }
            if (ManagerBehaviour<EndGameManager>.instance != null)
            {
                ManagerBehaviour<EndGameManager>.instance.usedCheats = true;
            }
            if (ManagerBehaviour<ScenarioManager>.instance != null)
            {
                ManagerBehaviour<ScenarioManager>.instance.usedCheats = true;
            }
        }
        
        private bool IsCheatCommand(string commandName)
        {
            foreach (var nonCheatCommandName in NonCheatCommandNames)
            {
                // This is a prefix match that ignores case. 'IWorkedHard' and 'iworkedhard with
                // args' are non-cheats, while every other command, even echo or fps, counts as a
                // cheat.
                if (commandName.StartsWith(nonCheatCommandName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private void RegisterCommands()
        {
            Console.AddCommand(new Command<string>("echo", delegate (string str)
            {
                Console.Log(str);
            }));
            Console.AddCommand(new Command<string>("eval", delegate (string str)
            {
                // SendMessage calls an Evaluate method on each component of this GameObject; with
                // Unity's default options an error is logged if none has one.
                this.SendMessage("Evaluate", str);
            }));

            Console.AddCommand(new Command<float>("hyperspeed", delegate (float scale)
            {
                ManagerBehaviour<SpeedControls>.instance.ForceTimeScale(scale);
            }));
            Console.AddCommand(new Command<float>("smallloan", this.SmallLoan));
            Console.AddCommand(new Command("coordinates", delegate
            {
                // Toggles the tile-coordinate overlay; pqd below only ever activates its debugger
                // and never hides it.
                this.tilePosDebugGameObject.SetActive(!this.tilePosDebugGameObject.activeSelf);
            }));
            Console.AddCommand(new Command("pqd", delegate
            {
                this.pathfindingQueryDebugger.SetActive(true);
            }));

            Console.AddCommand(new Command("force_input_unlock", delegate ()
            {
                InputManager.instance.ForceUnlock();
            }));

            Console.AddCommand(new Command<string>("trigger_static_event", this.TriggerStaticEvent));
            Console.AddCommand(new Command<string>("trigger_dynamic_event", this.TriggerDynamicEvent));
            Console.AddCommand(new Command<string>("trigger_forced_static_event", this.TriggerStaticEventForced));
            Console.AddCommand(new Command<string>("trigger_pr_event", this.TriggerPREvent));
            Console.AddCommand(new Command<string>("offer", this.OfferContract));
            Console.AddCommand(new Command("fps", this.ToggleFpsCounter));
            Console.AddCommand(new Command("farout", this.Farout));
            Console.AddCommand(new Command("advance_tutorial", delegate ()
            {
                ManagerBehaviour<TutorialManager>.instance.AdvanceTutorial(true);
            }));
            Console.AddCommand(new Command<string>("build", this.Build));
            Console.AddCommand(new Command<string>("advance_town", this.AdvanceTown));
            // create takes a product name followed by an integer quantity, both handed to Create.
            Console.AddCommand(new Command<string, int>("create", this.Create));
            Console.AddCommand(new Command("kill", this.Kill));
            Console.AddCommand(new Command("reset_help", this.ResetHelp));
            Console.AddCommand(new Command("force_permit_offer", this.ForcePermitOffer));
            Console.AddCommand(new Command("unlock_all_tech", this.UnlockAllTech));
            Console.AddCommand(new Command("force_purchase_shares", this.ForcePurchaseShares));
            Console.AddCommand(new Command<string>("unlock_tech", this.UnlockTech));
            Console.AddCommand(new Command<string>("create_top_notification", this.CreateTopNotification));
            Console.AddCommand(new Command("skip_campaign_step", this.SkipCampaignStep));
            Console.AddCommand(new Command<int>("go_to_campaign_step", this.GoToCampaignStep));
            Console.AddCommand(new Command("pathfinding_multithreading_True", this.SetConnectivityNetworkBuildModeMultithreadingTrue));
            Console.AddCommand(new Command("pathfinding_multithreading_False", this.SetConnectivityNetworkBuildModeMultithreadingFalse));
            Console.AddCommand(new Command(IWorkedHardCommandName, IWorkedHard));


            // The AI debug panel command is registered only in DEV1 release builds.
            if (GameVersion.Get().releaseType == GameVersion.ReleaseType.DEV1)
            {
                Console.AddCommand(new Command("ai_debug", this.OpenAiDebugPanel));
            }
        }

        /// <summary>
        /// Completes every stat of the assigned achievement and force-unlocks it. Because this
        /// command is excluded from cheat detection, it does so without disabling achievements.
        /// Nothing happens when no AchievementManager exists.
        /// </summary>
        private void IWorkedHard()
        {
            if (AchievementManager.instance != null)
            {
                this.iWorkedHardAchievement.SetAllStatValuesToCompleted();
                AchievementManager.instance.UnlockAchievementForced(this.iWorkedHardAchievement);
            }
        }

        /// <summary>
        /// Both multithreading commands do nothing when the BuildModeConnectivityNetwork singleton
        /// is absent.
        /// </summary>
        private void SetConnectivityNetworkBuildModeMultithreadingTrue()
        {
            if (BuildModeConnectivityNetwork.instance)
            {
                BuildModeConnectivityNetwork.instance.SetMultithreadedPathfindingActive(true);
            }
        }

        private void SetConnectivityNetworkBuildModeMultithreadingFalse()
        {
            if (BuildModeConnectivityNetwork.instance)
            {
                BuildModeConnectivityNetwork.instance.SetMultithreadedPathfindingActive(false);
            }
        }

        private void OpenAiDebugPanel()
        {
            this.aiDebugPanel.Open();
        }

        /// <summary>
        /// Completes every campaign step up to stepIndex through the CampaignController; the
        /// command is ignored when no controller exists.
        /// </summary>
        private void GoToCampaignStep(int stepIndex)
        {
            if (ManagerBehaviour<CampaignController>.instance)
            {
                ManagerBehaviour<CampaignController>.instance.CompleteAllStepsTillIndex(stepIndex);
            }
        }

        private void SkipCampaignStep()
        {
            if (ManagerBehaviour<CampaignController>.instance)
            {
                ManagerBehaviour<CampaignController>.instance.GoToNextCampaignStep();
            }
        }

        private void CreateTopNotification(string notificationText)
        {
            TopNotificationsBar.CreateSimpleNotification(notificationText, TopNotificationType.Neutral);
        }

        /// <summary>
        /// The first AI player buys the first bundle, among the active actor's CompanySharesAgent
        /// bundles, that the active actor owns. The method returns quietly when there is no AI
        /// player or no such bundle.
        /// </summary>
        private void ForcePurchaseShares()
        {
            ReadOnlyList<AiPlayer> aiPlayers = ManagerBehaviour<AiPlayerManager>.instance.aiPlayers;
            if (aiPlayers.count == 0)
            {
                return;
            }
            AiPlayer buyer = aiPlayers.First();
            CompanySharesAgent component = Player.activeActor.Get<CompanySharesAgent>();
            CompanyShareBundle companyShareBundle = null;
            foreach (CompanyShareBundle bundle in component.bundles)
            {
                if (bundle.owner == Player.activeActor)
                {
                    companyShareBundle = bundle;
                    break;
                }
            }
            if (companyShareBundle == null)
            {
                return;
            }
            component.PurchaseBundle(buyer, companyShareBundle);
        }

        private void SmallLoan(float amount)
        {
            // Moves the rounded amount from State.instance.money to the human player's money under
            // the cheat category. Mathf.RoundToInt sends halves to the even integer, so 2.5 gives
            // 2 and 1500.7 gives 1501.
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, Player.humanPlayer.money, Mathf.RoundToInt(amount), ManagerBehaviour<MoneyManager>.instance.cheatCategory, null, 0f);
        }

        /// <summary>
        /// Empty names and a disabled tech tree are rejected first, each with a log message. The
        /// name is then matched exactly and case-sensitively against each TechTreeUnlock asset, and
        /// only the first hit is force-unlocked for the active actor.
        /// </summary>
        private void UnlockTech(string techName)
        {
            if (string.IsNullOrEmpty(techName))
            {
                Debug.Log("Can't unlock tech: Tech name required");
                return;
            }
            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled)
            {
                Debug.Log("Can't unlock tech: Tech tree disabled");
                return;
            }
            foreach (TechTreeUnlock techTreeUnlock in GameData.instance.GetAssets<TechTreeUnlock>(null))
            {
                if (techTreeUnlock.unlockName == techName)
                {
                    Player.activeActor.techTree.ForceUnlock(techTreeUnlock);
                    return;
                }
            }
            Debug.Log("Can't find tech by name: " + techName);
        }

        private void UnlockAllTech()
        {
            if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled)
            {
                Debug.Log("Can't unlock tech: Tech tree disabled");
                return;
            }
            List<TechTreeUnlock> assets = GameData.instance.GetAssets<TechTreeUnlock>(null);
            Player.activeActor.techTree.ForceUnlocks(assets);
            foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
            {
                aiPlayer.techTree.ForceUnlocks(assets);
            }
            // The list comes from a pool and goes back to ListPool only after the active actor and
            // every AI player have received all unlocks; it must not be used after Return.
            ListPool<TechTreeUnlock>.Return(assets);
        }

        private void ForcePermitOffer()
        {
            Player.activeActor.Get<LocalPlayerPurchaseOfferAgent>().DebugForceRandomOffer();
        }

        private void ResetHelp()
        {
            ManagerBehaviour<HelpManager>.instance.ResetAll();
        }

        private void Kill()
        {
            // Destroy all settlements in reverse order of their panels in the UI.
            List<BuildingPanelViewModel> orderedSettlementPanels = FindObjectsOfType<BuildingPanelViewModel>()
                .Where(m => m.building.GetComponent<TownCenter>())
                .OrderByDescending(w => w.transform.GetSiblingIndex())
                .ToList();

            // The panels were snapshotted with ToList before any settlement is killed, so the loop
            // walks a fixed list. Settlements without an ISettlementDeathManager are skipped.
            foreach (BuildingPanelViewModel panel in orderedSettlementPanels)
            {
                ISettlementDeathManager killer = panel.building.settlement.GetComponent<ISettlementDeathManager>();
                Console.LogInfo($"Destroyed {panel.building.settlement.settlementName} settlement.");
                if (killer == null) continue;
                killer.KillSettlement();
            }
        }

        /// <summary>
        /// Looks the product up by asset name, then walks the building panels from the last sibling
        /// to the first and fills only the first building whose storage has free space for it.
        /// Example: quantity 50 with 30 free puts 30 there and warns, and the other 20 are placed
        /// nowhere; quantity 20 with 30 free puts all 20 and logs info.
        /// </summary>
        private void Create(string product, int quantity)
        {
            ProductDefinition asset = GameData.instance.GetAsset<ProductDefinition>(product);
            if (asset)
            {
                var orderedPanels = FindObjectsOfType<BuildingPanelViewModel>()
                    .OrderByDescending(w => w.transform.GetSiblingIndex());
                foreach (BuildingPanelViewModel admin in orderedPanels)
                {
                    int freeSpace = admin.building.storage.FreeSpace(asset, false, true, null);
                    if (freeSpace > 0)
                    {
                        int amount = Mathf.Min(freeSpace, quantity);
                        admin.building.storage.Put(asset, amount, null);

                        if (amount < quantity)
                        {
                            Console.LogWarning($"Storage could not take {quantity} {asset.productName} instead created {amount} {asset.productName} and added to {admin.building.buildingName}");
                            return;
                        }
                        
                        Console.LogInfo($"Created {amount} {asset.productName} and added to {admin.building.buildingName}");
                        return;
                    }
                }

                Console.LogError("Could not find suitable open building panel.");
                return;
            }
            Console.LogError("Could not find product with name: '" + product + "'");
        }

        /// <summary>
        /// An empty name picks a random settlement whose advancement can currently advance;
        /// otherwise the first settlement whose name matches exactly is used. Advancement starts
        /// for the permit owner of the settlement's region, and an error is logged when no
        /// settlement was found.
        /// </summary>
        private void AdvanceTown(string settlementName)
        {
            SettlementBase settlementBase = null;
            if (string.IsNullOrEmpty(settlementName))
            {
                settlementBase = ManagerBehaviour<SettlementManager>.instance.settlements.Where(s => s.advancement.canAdvance).ToList().RandomItem(true);
            }
            else
            {
                settlementBase = ManagerBehaviour<SettlementManager>.instance.settlements.Find((SettlementBase s) => s.settlementName == settlementName);
            }
            if (settlementBase)
            {
                settlementBase.advancement.StartAdvancement(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlementBase.region, null));
            }
            else
            {
                Debug.LogError("Could not find settlement " + settlementName);
            }
        }

        /// <summary>
        /// Does nothing for an empty name or a name with no Building asset; otherwise starts build
        /// mode with that building.
        /// </summary>
        private void Build(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            Building asset = GameData.instance.GetAsset<Building>(prefabName);
            if (!asset)
            {
                return;
            }
            BuildBuildingMode.instance.PrepareAndStart(asset, null, null);
        }

        /// <summary>
        /// Toggles an extended zoom range on the locked camera by writing private
        /// CameraZoomController fields through reflection. If any field is not found, it returns
        /// before flipping isFarout, so the toggle state matches what was actually applied.
        /// </summary>
        private void Farout()
        {
            float step = 0.3f;
            float minZoom = 20f;
            float maxZoom = 1000000f;
            LockedCameraMode lockedCameraMode = ManagerBehaviour<CameraManager>.instance.GetCameraMode<LockedCameraMode>(CameraModeType.LOCKED);
            var zoomControllerField = lockedCameraMode.GetType().GetField("zoomController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (zoomControllerField == null)
            {
                return;
            }
            var zoomController = zoomControllerField.GetValue(lockedCameraMode) as CameraZoomController;
            var minZoomField = zoomController.GetType().GetField("_minZoom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var maxZoomField = zoomController.GetType().GetField("_maxZoom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var zoomStepField = zoomController.GetType().GetField("step", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (minZoomField == null || maxZoomField == null || zoomStepField == null)
            {
                return;
            }
            if (!this.isFarout)
            {
                this.minZoomCache = (float)minZoomField.GetValue(zoomController);
                this.maxZoomCache = (float)maxZoomField.GetValue(zoomController);
                this.zoomStepCache = (float)zoomStepField.GetValue(zoomController);
                // The current absolute zoom is converted into the new range so the camera does not
                // jump. Example: limits 10 to 100 at normalized 0.5 give 55, which InverseLerp
                // over 20 to 1000000 turns into about 0.000035. A current zoom below 20 clamps to
                // 0, which means zoom 20.
                float currentZoom = Mathf.Lerp(this.minZoomCache, this.maxZoomCache, zoomController.normalizedZoom);
                minZoomField.SetValue(zoomController, minZoom);
                maxZoomField.SetValue(zoomController, maxZoom);
                zoomController.normalizedZoom = Mathf.InverseLerp(minZoom, maxZoom, currentZoom);
                zoomStepField.SetValue(zoomController, step);
            }
            else
            {
                // Restoring writes back the cached limits and step but leaves normalizedZoom
                // unchanged, so that fraction is now read against the original range.
                minZoomField.SetValue(zoomController, this.minZoomCache);
                maxZoomField.SetValue(zoomController, this.maxZoomCache);
                zoomStepField.SetValue(zoomController, this.zoomStepCache);
            }
            this.isFarout = !this.isFarout;
        }

        /// <summary>
        /// Offers a new contract for the named product to one settlement picked at random from all
        /// settlements.
        /// </summary>
        private void OfferContract(string productName)
        {
            SettlementBase settlementBase = ManagerBehaviour<SettlementManager>.instance.settlements.RandomItem(false);
            ProductDefinition asset = GameData.instance.GetAsset<ProductDefinition>(productName);
            settlementBase.contracts.OfferNewContract(asset);
        }

        /// <summary>
        /// An empty name starts an auction with null passed as the definition. A name is resolved
        /// to a PrAndMarketingAuctionDefinition asset, and an unknown one logs an error instead of
        /// starting anything.
        /// </summary>
        private void TriggerPREvent(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(null);
                return;
            }
            PrAndMarketingAuctionDefinition asset = GameData.instance.GetAsset<PrAndMarketingAuctionDefinition>(eventName);
            if (asset)
            {
                ManagerBehaviour<PrAndMarketingManager>.instance.StartAuction(asset);
                return;
            }
            Debug.LogError("Could not find event with name " + eventName);
        }

        /// <summary>
        /// An empty name triggers a random dynamic event for today's date. A name is passed
        /// straight to the WorldEventManager with the active actor's world events, with no lookup
        /// here.
        /// </summary>
        private void TriggerDynamicEvent(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                Debug.Log("Triggering random dynamic event...");
                ManagerBehaviour<WorldEventManager>.instance.TriggerRandomDynamicEvent(ManagerBehaviour<TimeManager>.instance.today);
                return;
            }
            Debug.Log("Triggering dynamic event: " + eventName);
            ManagerBehaviour<WorldEventManager>.instance.TriggerDynamicEvent(eventName, Player.activeActor.worldEvents);
        }

        /// <summary>
        /// Unlike TriggerStaticEvent, a name is required, and a pooled WorldEventCreationParams
        /// with forceEvent set is passed along.
        /// </summary>
        private void TriggerStaticEventForced(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                Debug.LogError("Can't trigger event: Name required");
                return;
            }
            var creationParams = WorldEventCreationParams.GetFromPool();
            creationParams.forceEvent = true;
            ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventName, Player.activeActor.worldEvents, creationParams);
        }

        /// <summary>
        /// An empty name triggers a random static event for today; a name triggers that event for
        /// the active actor without creation parameters.
        /// </summary>
        private void TriggerStaticEvent(string eventName)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                ManagerBehaviour<WorldEventManager>.instance.TriggerRandomStaticEvent(ManagerBehaviour<TimeManager>.instance.today);
                return;
            }
            ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(eventName, Player.activeActor.worldEvents);
        }

        /// <summary>
        /// Disabled switches to Normal, and any other operation mode switches to Disabled. Nothing
        /// happens when no AFPSCounter exists in the scene.
        /// </summary>
        private void ToggleFpsCounter()
        {
            CodeStage.AdvancedFPSCounter.AFPSCounter afpscounter = FindObjectOfType<CodeStage.AdvancedFPSCounter.AFPSCounter>();
            if (afpscounter)
            {
                if (afpscounter.OperationMode == CodeStage.AdvancedFPSCounter.OperationMode.Disabled)
                {
                    afpscounter.OperationMode = CodeStage.AdvancedFPSCounter.OperationMode.Normal;
                    return;
                }
                afpscounter.OperationMode = CodeStage.AdvancedFPSCounter.OperationMode.Disabled;
            }
        }

        private void Awake()
        {
            // Mirrors every Unity log message into the dev console as '[time] [type]: message'.
            // Awake runs before Start, so messages logged while commands are registered are
            // mirrored too.
            Application.logMessageReceived += delegate (string condition, string stackTrace, LogType logType)
            {
                Console.Log(string.Format("[{0}] [{1}]: {2}", DateTime.Now.ToString(), logType.ToString(), condition));
            };
        }
    }
}
