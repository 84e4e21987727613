using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Base class for a view model that triggers the construction of some kind of connected network like power lines etc.
    /// </summary>
    public abstract class ConnectivityNetworkConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
    {
        public ConnectivityNetworkUiConfig network { get; }

        /// <summary>
        /// Config for the tier of the respective network.
        /// </summary>
        public ConnectivityNetworkUiConfig.TierConfig tier { get; }

        public override Sprite image => tier.uiTileImage;

        /// <summary>
        /// Without a separate locked image the normal image is shown and desaturated instead.
        /// </summary>
        public override Sprite lockedImage => !tier.lockedUiTileImage ? image : tier.lockedUiTileImage;

        public override bool desaturateLockedImage => !tier.lockedUiTileImage;

        public override string name => tier.displayName;

        public override string description => tier.description;

        public override string cost => Currency.ToString(GetCost());

        public override void Invoke()
        {
            // Other edit modes are stopped before the subclass starts its own build mode.
            EditMode.StopEditModes();
            StartBuildMode();
        }

        protected abstract int GetCost();

        protected abstract void StartBuildMode();

        /// <summary>
        /// Both values are fixed at construction; every display property reads from the tier.
        /// </summary>
        protected ConnectivityNetworkConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network, ConnectivityNetworkUiConfig.TierConfig tier)
        {
            this.network = network;
            this.tier = tier;
        }
    }
}
