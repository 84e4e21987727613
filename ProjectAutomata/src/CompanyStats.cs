/*
 * Values a company by what it owns. A region is worth its permit cost plus what the actor paid for
 * its buildings there. The company is worth the sum over the regions whose permit it holds, scaled
 * up by how many share bundles competitors own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CompanyStats : ActorComponent
    {
        public int ComputeRegionValue(Region region, float assetsValueMultiplier = 1)
        {
            float res = PermitManager.instance.GetPermitCost(region, null);
            float buildingsValue = 0;

            foreach (var building in actor.buildings)
            {
                if (building.region != region)
                    continue;

                buildingsValue += (float)building.paidToBuildAmount;
            }

            res += buildingsValue * assetsValueMultiplier;

            return Mathf.RoundToInt(res);
        }

        public int ComputeCompanyValue()
        {
            float res = ComputeRegionsValue();

            CompanySharesAgent agent = actor.Get<CompanySharesAgent>();
            // E.g. 10 bundles with 3 held by competitors gives 1 + 0.1 × 3 = 1.3, so a regions
            // value of 1000 yields 1300; Max keeps the factor at least 1.
            float multi = 1 + 1f / agent.bundleCount * agent.CountBundlesOwnedByCompetition();
            multi = Mathf.Max(1, multi);

            return Mathf.RoundToInt(res * multi);
        }

        public int ComputeRegionsValue()
        {
            float res = 0;

            foreach (var region in RegionManager.instance.regions)
            {
                if (PermitManager.instance.GetPermitOwner(region, null) != actor)
                    continue;

                res += ComputeRegionValue(region);
            }

            return Mathf.RoundToInt(res);
        }
    }
}
