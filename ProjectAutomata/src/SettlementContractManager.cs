/*
 * Per-settlement holder of the single contract a settlement can have at a time, along with its map
 * icon and sounds. After the initial build, Initialize creates the icon on the settlement's
 * contract target building. A new game starts the daily check at the first month end; a loaded
 * game starts it at once. At each day end, a completed current contract plays its success or
 * failure sound and is cleared. OfferNewContract replaces any existing contract, asks the
 * ContractGenerator for a new one and raises OnContractOffered, which ContractSpawner turns into
 * an auction.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Xml.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class SettlementContractManager : SettlementBehaviour, ISettlementContractsManager,
        ISettlementResetAndSpawnListener
    {
        public AudioEvent contractOfferedEvent;
        public AudioEvent contractAcceptedEvent;
        public AudioEvent contractRejectedEvent;
        public AudioEvent contractCompletedEvent;
        public AudioEvent contractFailedEvent;
        public RangedInt regularContractDelayMonths;
        public RangedInt homeContractDelayMonths;
        public ContractGenerator contractGenerator;
        public SettlementActionIcon iconPrefab;
        private SettlementActionIcon contractIcon;
        /// <summary>
        /// The only saved state; the same field holds the open offer and, after acceptance, the
        /// running contract.
        /// </summary>
        [SavegameSerialized] private DeliveryContract _currentContract;

        public DeliveryContract currentContract
        {
            get { return _currentContract;  }
            set { _currentContract = value; }
        }

        public bool hasContract => currentContract != null;

        private bool isHomeTown => Player.humanPlayer.hqBuilt && Player.humanPlayer.hq.settlement == this.settlement;

        private void Start()
        {
            ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += Initialize;
        }

        /// <summary>
        /// One-shot: it removes itself from onMonthEnd after hooking EndOfDay, so a new game's
        /// daily check begins at the first month end.
        /// </summary>
        private void InitializeContracts(GameDate gd)
        {
            ManagerBehaviour<TimeManager>.instance.onDayEnd += EndOfDay;
            ManagerBehaviour<TimeManager>.instance.onMonthEnd -= InitializeContracts;
        }

        private void EndOfDay(GameDate gd)
        {
            // An offer that is never accepted also ends here once its end date passes, as a
            // failure.
            if (hasContract && currentContract.completed)
            {
                SoundManager.instance.PlayOneShot(currentContract.fulfilled ? contractCompletedEvent : contractFailedEvent, null, GameOptions.soundEffectsValue);
                CompleteContract();
            }
        }

        private void ResetContractOffer()
        {
            EndCurrentContractOffer();
        }

        private void EndCurrentContractOffer()
        {
            if (currentContract != null)
            {
                // Back-dating makes any reference still held see the contract as failed.
                currentContract.Reject();
                currentContract = null;
            }

            // Relies on the icon that Initialize creates.
            contractIcon.isVisible = false;
        }

        private bool OfferNewContract(OfferContractOptions options, ProductDefinition product)
        {
            if (settlement.isDead)
            {
                return false;
            }

            var campaignController = ManagerBehaviour<Campaign.CampaignController>.instance;
            // A campaign restriction blocks every offer, including one for a given product.
            if (campaignController && campaignController.contractsRestricted)
            {
                return false;
            }

            // The existing contract is ended first, even if no new one can be generated
            // afterwards.
            if (currentContract != null)
            {
                EndCurrentContractOffer();
            }

            // When a product is given, the generator check is skipped; a settlement that is
            // advancing gets no offer at all.
            if (!settlement.advancement.isAdvancing && (product != null || contractGenerator.CanGenerateContract(options)))
            {
                currentContract = contractGenerator.GenerateNewContract(settlement, options, product);
                if (currentContract != null)
                {
                    contractIcon.ShowIcon(currentContract.product);
                    SoundManager.instance.PlayOneShot(contractOfferedEvent, null, GameOptions.soundEffectsValue);
                    // Raised only after the contract and its icon are in place.
                    OnContractOffered?.Invoke(currentContract);
                    return true;
                }
                else
                {
                    Debug.Log("Tried to generate contract, but failed");
                }
            }
            else
            {
                Debug.Log("Can't generate contract");
            }
            return false;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<SettlementManager>.instance)
            {
                ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= Initialize;
            }

            if (contractIcon && ManagerBehaviour<ObjectIconManager>.instance)
            {
                ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(contractIcon, iconPrefab);
            }

            // Drops every subscriber so none is called after destruction.
            OnContractOffered = null;
        }

        public event Action<Contract> OnContractOffered;

        public void Initialize(bool loadFromSavegame)
        {
            ContractsTarget contractTarget = settlement.buildings.contractTarget;
            // A new game, or a settlement without a target, starts with no contract even if one
            // was loaded.
            if (!loadFromSavegame || contractTarget == null)
            {
                currentContract = null;
            }

            if (contractTarget)
            {
                contractIcon = ManagerBehaviour<ObjectIconManager>.instance.CreateAndRegisterIcon(iconPrefab,
                    contractTarget.gameObject, "Settlements");
                contractIcon.isVisible = false;
                contractIcon.contextBuilding = settlement.region.regionalBuilding;

                if (loadFromSavegame)
                {
                    // Only a loaded offer that has not been accepted shows its icon again.
                    if (hasContract && !currentContract.active)
                    {
                        contractIcon.ShowIcon(currentContract.product);
                    }
                    ManagerBehaviour<TimeManager>.instance.onDayEnd += EndOfDay;
                }
                else
                {
                    ManagerBehaviour<TimeManager>.instance.onMonthEnd += InitializeContracts;
                }
            }
        }

        /// <summary>
        /// Only plays the sound and hides the icon; registering the returned contract is left to
        /// the caller.
        /// </summary>
        public DeliveryContract AcceptContract()
        {
            SoundManager.instance.PlayOneShot(contractAcceptedEvent, null, GameOptions.soundEffectsValue);
            contractIcon.isVisible = false;
            return currentContract;
        }

        /// <summary>
        /// Called by DeliveryContract.ClearContract and by EndOfDay.
        /// </summary>
        public void CompleteContract()
        {
            currentContract = null;
            contractIcon.isVisible = false;
        }

        public void RejectContract()
        {
            SoundManager.instance.PlayOneShot(contractRejectedEvent, null, GameOptions.soundEffectsValue);
            ResetContractOffer();
        }

        public bool OfferNewContract(OfferContractOptions options = OfferContractOptions.Default)
        {
            return OfferNewContract(options, null);
        }

        public bool OfferNewContract(ProductDefinition product)
        {
            return OfferNewContract(OfferContractOptions.Default, product);
        }

        public bool CanResetAndSpawn(out string error)
        {
            // A settlement that holds an offer or a contract cannot be reset.
            if (_currentContract != null)
            {
                error = "There is an active contract";
                return false;
            }

            error = null;
            return true;
        }

        public void ResetAndSpawn(int population)
        {
        }
    }
}
