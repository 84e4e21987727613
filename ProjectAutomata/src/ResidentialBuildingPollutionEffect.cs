/*
 * Kills a residential building when any affected tile's pollution exceeds pollutionThreshold, and
 * resurrects it once no tile does. The scan returns at the first tile over the threshold, so a
 * dead building stays dead while at least one tile remains too polluted.
 */
namespace ProjectAutomata
{
    public class ResidentialBuildingPollutionEffect : ThresholdBuildingPollutionEffect
    {
        private LazyComponentRef<ResidentialBuilding> _residentialBuilding;

        public override void ApplyPollutionEffect()
        {
            var res = _residentialBuilding.Get(this);
            if (!res)
                return;
            
            // Go through all the affected tiles and check if it's in threshold area (or until if it's already dead)
            foreach (var coord in _affectedCoords)
            {
                float pollution = ManagerBehaviour<PollutionManager>.instance.GetPollution(coord.x, coord.y);
                if (!res.isDead && pollution > pollutionThreshold)
                {
                    res.Kill();
                    return;
                }
                else if (res.isDead && pollution > pollutionThreshold)
                {
                    return;
                }
            }

            // Reached only when no affected tile exceeded the threshold; with no affected
            // coordinates a dead building is always resurrected.
            if (res.isDead)
                res.Resurrect();
        }
    }
}
