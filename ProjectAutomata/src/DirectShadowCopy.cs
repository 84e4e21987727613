/*
 * Copies the light's screen-space shadow mask into a screen-sized single-channel texture and
 * publishes it to shaders as the global _MainShadowMap. Awake attaches one command buffer to the
 * Light on the same object, and Update keeps the texture matching the screen and refills that
 * buffer whenever the texture is recreated.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class DirectShadowCopy : MonoBehaviour
    {
        public int _shadowmapRes;

        private CommandBuffer _bufGrabShadowmap;
        private RenderTexture _shadowmap;
        
		private void Awake()
		{
			Light l = GetComponent<Light>();
			_bufGrabShadowmap = new CommandBuffer();
            _bufGrabShadowmap.name = "Grab shadowmap for Fog";
            l.AddCommandBuffer(LightEvent.AfterScreenspaceMask, _bufGrabShadowmap);
		}

        private void UpdateBuffer()
        {
            // Clearing first keeps exactly one blit, aimed at the current texture; the buffer
            // object stays registered on the light, so only its contents change.
            _bufGrabShadowmap.Clear();
            _bufGrabShadowmap.Blit(BuiltinRenderTextureType.CurrentActive, _shadowmap);
        }

        // Update is called once per frame
        void Update()
        {
            if(_shadowmap == null || _shadowmap.width != Screen.width || _shadowmap.height != Screen.height)
            {
                if(_shadowmap != null)
                {
                    DestroyImmediate(_shadowmap);
                }

                _shadowmap = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.R8);

                UpdateBuffer();
            }
            // Cleared to white every frame in Update, before rendering, so the light's command
            // buffer writes into a fresh target.
            Graphics.SetRenderTarget(_shadowmap);
            GL.Clear(true, true, Color.white);
            Shader.SetGlobalTexture("_MainShadowMap", _shadowmap);
        }

		private void OnDestroy()
		{
			if(_shadowmap)
            {
                Destroy(_shadowmap);
            }
		}
    }
}
