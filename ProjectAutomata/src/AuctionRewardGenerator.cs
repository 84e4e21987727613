/*
 * Base for data assets that create the reward an auction hands to its winner.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AuctionRewardGenerator : ScriptableObject
    {
        public abstract IAuctionReward GenerateReward();
    }
}
