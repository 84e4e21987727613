/*
 * Display-name lookups for any GameObject; a null or destroyed object gives empty text instead of
 * failing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public static class LogisticsHelper
    {
        public static string GetEntityName(GameObject gameObject)
        {
            if (!gameObject)
            {
                return string.Empty;
            }

            // Fallback order is ILogisticsUser.entityName, then Building.buildingName, then the
            // GameObject's own name.
            ILogisticsUser logisticsUser = gameObject.GetComponent<ILogisticsUser>();
            if (logisticsUser != null)
            {
                return logisticsUser.entityName;
            }

            Building component = gameObject.GetComponent<Building>();
            if (component)
            {
                return component.buildingName;
            }

            return gameObject.name;
        }
        
        public static string GetCityName(GameObject gameObject)
        {
            if (!gameObject)
            {
                return string.Empty;
            }
            
            Building component = gameObject.GetComponent<Building>();
            // Objects with no Building, or with a building that has no settlement, give an empty
            // name.
            if (!component || !component.settlement)
            {
                return string.Empty;
            }

            return component.settlement.settlementName;
        }
    }
}
