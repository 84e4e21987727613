/*
 * Publishes a UI colour ramp as a global shader texture, using the one given to SetUiColorRemap or
 * the default when none is set, and puts the default back when destroyed. It also runs in edit
 * mode.
 */
using UnityEngine;

namespace ProjectAutomata
{
  [ExecuteInEditMode]
  public class UIColorRemapManager : MonoBehaviour
  {
    public Texture2D defaultUIColorRamp;
    private Texture2D uiColorRemapTexture;

    public void SetUiColorRemap(Texture2D uiColorRemapTexture)
    {
      this.uiColorRemapTexture = uiColorRemapTexture;
      UpdateMaterials();
    }

    private void UpdateMaterials()
    {
      UpdateMaterials(uiColorRemapTexture ? uiColorRemapTexture : defaultUIColorRamp);
    }

    private void UpdateMaterials(Texture2D remapTexture)
    {
      Shader.SetGlobalTexture("_UIColorRemap", remapTexture);
    }

    private void Awake() {
      UpdateMaterials();
    }

    private void OnDestroy() {
      UpdateMaterials(defaultUIColorRamp);
    }
  }
}
