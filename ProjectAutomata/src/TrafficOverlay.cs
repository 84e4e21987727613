/*
 * Draws the traffic manager's locking debug texture over the camera image. Each frame it copies
 * that texture into its own material, and OnRenderImage blits the screen through the material.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TrafficOverlay : MonoBehaviour
    {
        public Shader shader;

        /// <summary>
        /// Created from the shader in Awake and destroyed in OnDestroy.
        /// </summary>
        private Material material;

        private void Awake() {
            material = new Material(shader);
        }

        private void OnDestroy() {
            if (material) {
                Destroy(material);
            }
        }

        private void Update() {
            // Without a debug texture the material keeps the values it was last given.
            var debugTexture = ManagerBehaviour<TrafficManager>.instance.lockingDebug?.debugTexture;
            if (!debugTexture) {
                return;
            }
            
            material.SetTexture("_TrafficTexture", debugTexture);
            // Packs texture width and height with texels per world tile. A 512-wide texture on a
            // 256-tile world gives 2.
            material.SetVector("_TrafficTextureSize", new Vector4(debugTexture.width, debugTexture.height, (float) debugTexture.width / World.Size, (float) debugTexture.height / World.Size));
        }

        private void OnRenderImage(RenderTexture src, RenderTexture dest) {
            Graphics.Blit(src, dest, material);
        }
    }
}
