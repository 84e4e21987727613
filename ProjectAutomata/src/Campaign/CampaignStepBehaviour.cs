namespace Campaign
{
    /// <summary>
    /// The side effect a campaign step runs in CampaignStep.InvokeCustomBehaviour; None runs
    /// nothing.
    /// </summary>
    public enum CampaignStepBehaviour
    {
        None,
        RestrictAll,
        SpawnContractAuction,
        SpawnInvestInScience,
        SpawnPushingScientificBoundaries,
        SpawnStateBuyIn,
        SpawnGlobalShortage,
        EnableHeadquartersResourceRestriction,
        DisableHeadquartersResourceRestriction,
        EnableHeadquartersShopsRestriction,
        DisableHeadquartersShopsRestriction
    }
}
