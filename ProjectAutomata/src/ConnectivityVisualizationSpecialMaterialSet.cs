/*
 * Picks a visualization material by priority: preview first, then hologram, otherwise the default.
 */
using UnityEngine;

namespace ProjectAutomata
{

public class ConnectivityVisualizationSpecialMaterialSet : MonoBehaviour
{
    public Material defaultMaterial;
    public Material hologramMaterial;
    public Material previewMaterial;

    public Material GetMaterial(bool isPreview, bool isReal, bool isHolo)
    {
        return isPreview ? previewMaterial : isHolo ? hologramMaterial : defaultMaterial;
    }
}

}
