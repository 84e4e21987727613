using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// While this mono exists it doesnt do anything.
    /// This just serves as a search anchor for several systems.
    /// Currently for vehicles and fleet maintenance backpack visualization.
    /// </summary>
	public class VehicleProductVisualizationAnchor : MonoBehaviour
    {
    }
}
