/*
 * Each frame, asks SVGPreRenderer for a 128 by 128 texture of asset and assigns it to a RawImage
 * on this object.
 */
using UnityEngine;
using SVGImporter;
using ProjectAutomata;
using UnityEngine.UI;

public class SvgPreRenderTest : MonoBehaviour
{
    public SVGAsset asset;

    public void Update()
    {
        var tex = SVGPreRenderer.instance.GetPrerendered(asset, 128, 128, false);
        Utils.GetOrAddComponent<RawImage>(this).texture = tex;
    }
}
