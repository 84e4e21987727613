/*
 * Bid controller asset for PR and marketing auctions; inherits MoneyBidController unchanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Auction Bid Controller")]
    public class PrAndMarketingBidController : MoneyBidController
    {
    }
}
