/*
 * Common base for auction detail panels, each filled from an Auction through Initialize.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AuctionInfoUI : MonoBehaviour
    {
        public abstract void Initialize(Auction auction);
    }
}
