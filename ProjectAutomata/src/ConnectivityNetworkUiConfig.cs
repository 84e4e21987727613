/*
 * A designer asset describing how one connectivity network appears in build menus: per-tier
 * display data for plain segments, bridges and tunnels, plus a one-way option for each.
 * networkName ties the asset to the live network.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName="Rise of Industry/Networks/UI Config")]
    public class ConnectivityNetworkUiConfig : ScriptableObject
    {
        [Tooltip("Do NOT change this name, it's a unique identifier, save data depends on it")]
        [NonLocalizedField]
        public string networkName;
        public int uiOrder;

        public TierConfig[] tiers;
        public TierConfig[] bridgeTiers;
        public TierConfig[] tunnelTiers;

        public OneWayConfig oneWay;
        public OneWayConfig oneWayBridges;
        public OneWayConfig oneWayTunnels;

        /// <summary>
        /// Looked up by name on each access, so it needs a ConnectivityNetworkManager instance and
        /// returns whatever GetNetwork gives for networkName.
        /// </summary>
        public ConnectivityNetwork network => ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);

        /// <summary>
        /// One buildable tier: its name, its unlocked and locked tile icons, its tier number, its
        /// cost and its description.
        /// </summary>
        [Serializable]
        [LocalizedType]
        public class TierConfig
        {
            public string displayName;
            public Sprite uiTileImage;
            public Sprite lockedUiTileImage;
            public int tier;
            public double cost;
            public string description;
        }
        
        /// <summary>
        /// Whether one-way placement is offered for that kind of segment, how it is shown, and the
        /// tech tree unlock it is tied to.
        /// </summary>
        [Serializable]
        [LocalizedType]
        public class OneWayConfig
        {
            public bool enabled;
            public string displayName;
            
            [TextArea]
            public string description;
            public Sprite image;
            public Sprite imageLocked;
            
            [GameDataObjectProperty(typeof(TechTreeUnlock))]
            public TechTreeUnlock unlock;
        }
    }
}
