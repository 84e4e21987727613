/*
 * Holds an inspector reference to the warehouse this view targets.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class WarehouseUIView : MonoBehaviour
    {
        [Header("Target")]
        public Warehouse warehouse;
    }
}
