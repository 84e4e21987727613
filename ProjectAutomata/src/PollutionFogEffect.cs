/*
 * Draws pollution fog as a camera image effect. OnRenderImage copies the frame unchanged when fog
 * is off or the pollution manager returns no texture. Otherwise it blurs the pollution texture
 * with a compute shader and publishes both textures globally. It then draws fog at half resolution
 * with the fog material and composites it over the source with the blit material. Awake must
 * create both materials before the first render.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PollutionFogEffect : MonoBehaviour
    {
        public ComputeShader blurShader;
        public Shader shader;
        public Shader blitShader;
        
        public Gradient fogZoomColorGradient;

        public float lockedHeight;
        public float lockedCameraDensity;
        public float freeHeight;
        public float freeCameraDensity;
        
        Material materialInstance;
        Material blitMat;
        RenderTexture pollutionBlur;

        private void Awake()
        {
            // Instanced materials let UpdateMaterial write per-frame values without touching the
            // shader assets.
            materialInstance = new Material(shader);
            blitMat = new Material(blitShader);
        }

        void UpdateMaterial()
        {
            materialInstance.SetFloat("_LockedHeight", lockedHeight);
            materialInstance.SetFloat("_LockedCameraDensity", lockedCameraDensity);
            materialInstance.SetFloat("_FreeHeight", freeHeight);
            materialInstance.SetFloat("_FreeCameraDensity", freeCameraDensity);
        }
        
        void InitializeTexture()
        {
            // Created once, on the first fog frame, and reused after that. Random write lets the
            // compute kernel store into it.
            if (pollutionBlur)
                return;
            
            pollutionBlur = new RenderTexture(World.Size, World.Size, 0, RenderTextureFormat.RHalf) { enableRandomWrite = true };
            pollutionBlur.Create();
        }

        void OnDestroy()
        {
            if (materialInstance)
                Destroy(materialInstance);
            if (pollutionBlur)
                Destroy(pollutionBlur);
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            if (GameOptions.fogQuality == FogQuality.None)
            {
                Graphics.Blit(src, dest);
                return;
            }
            Texture pollution = PollutionManager.instance.AsTexture();

            if (!pollution)
            {
                Graphics.Blit(src, dest);
                return;
            }

            UpdateMaterial();

            InitializeTexture();
            
            // Integer division rounds down, so a 1921-pixel-wide source gives a 960-pixel-wide fog
            // target.
            RenderTexture tmp = RenderTexture.GetTemporary(src.width / 2, src.height / 2, 0);                            

            // Compute Blur
            blurShader.SetTexture(0, "_Source", pollution);
            blurShader.SetTexture(0, "_Result", pollutionBlur);

            var sourceSize = new Vector2(pollution.width, pollution.height);
            blurShader.SetVector("_Size", new Vector4(sourceSize.x, sourceSize.y, 1.0f / sourceSize.x, 1.0f / sourceSize.y));
            // One thread group per 8 texels in each direction, rounded up, so a 1001-texel width
            // dispatches 126 groups.
            blurShader.Dispatch(0, Mathf.CeilToInt(pollution.width / 8.0f), Mathf.CeilToInt(pollution.height / 8.0f), 1);
            
            // Perform Fog Render

            Shader.SetGlobalTexture("_PollutionTexture", pollution);
            Shader.SetGlobalTexture("_PollutionTextureBlur", pollutionBlur);

            // FANCY_FOG is a global keyword, changed only when its state differs. It is off for
            // the locked camera or Low quality and on otherwise.
            bool isLocked = CameraManager.instance.activeMode is LockedCameraMode || GameOptions.fogQuality == FogQuality.Low;

            if (isLocked && Shader.IsKeywordEnabled("FANCY_FOG"))
                Shader.DisableKeyword("FANCY_FOG");
            else if (!isLocked && !Shader.IsKeywordEnabled("FANCY_FOG"))
                Shader.EnableKeyword("FANCY_FOG");

            Graphics.Blit(null, tmp, materialInstance, 0);
                   
            // tmp is released right after the composite reads it, so nothing may keep _OtherTex
            // past this frame.
            Shader.SetGlobalTexture("_OtherTex", tmp);
            Graphics.Blit(src, dest, blitMat);
            RenderTexture.ReleaseTemporary(tmp);
        }
    }
}
