using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Prefab that represents visualised product.
    /// Usually assigned to <see cref="ProductDefinition.visualRepresentation"/>
    /// </summary>
    public class ProductVisualization : MonoBehaviour
    {
    }
}
