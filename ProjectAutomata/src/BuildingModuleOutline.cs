/*
 * Holds the BuildingOutline passed through Init, which BuildingOutline calls for buildings created
 * in its context.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingModuleOutline : MonoBehaviour
    {
        private BuildingOutline _moduleOwnerOutline;

        public void Init(BuildingOutline ownerOutline)
        {
            _moduleOwnerOutline = ownerOutline;
        }
    }
}
