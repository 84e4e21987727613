/*
 * Defines volume-blendable lighting settings for the post-processing stack and a renderer that
 * turns their background fields into the scene skybox. The attribute registers the renderer at the
 * before-transparent event under a menu path and also allows it in the scene view. The renderer
 * reads only the four background fields. On each render in play mode it configures one private
 * skybox material from the blended settings and assigns it to RenderSettings.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [System.Serializable]
    [PostProcess(typeof(LightingPropertiesRenderer), PostProcessEvent.BeforeTransparent, "Rise Of Industry/Lighting Properties", true)]
    public class LightingProperties : PostProcessEffectSettings
    {
        /// <summary>
        /// ColorUsage(false, true) hides alpha and allows HDR values for these ambient colors.
        /// </summary>
        [ColorUsage(false, true), Tooltip("The ambient light sky color.")]
        public ColorParameter skyColor = new ColorParameter();

        [ColorUsage(false, true), Tooltip("The ambient light equator color.")]
        public ColorParameter equatorColor = new ColorParameter();

        [ColorUsage(false, true), Tooltip("The ambient light ground color.")]
        public ColorParameter groundColor = new ColorParameter();


        /// <summary>
        /// By default the main and second suns are on and the third is off, because a BoolParameter
        /// left unset holds false.
        /// </summary>
        [Tooltip("Should the main sun be enabled.")]
        public BoolParameter enableMainSun = new BoolParameter{value = true};
        [Tooltip("Should the second sun be enabled.")]
        public BoolParameter enableSecondSun = new BoolParameter{value = true};
        [Tooltip("Should the third sun be enabled.")]
        public BoolParameter enableThirdSun = new BoolParameter();

        [Tooltip("The color of the main sun.")]
        public ColorParameter mainLightColor = new ColorParameter();
        [Tooltip("The color of the second sun.")]
        public ColorParameter secondLightColor = new ColorParameter{value = Color.white};
        [Tooltip("The color of the third sun.")]
        public ColorParameter thirdLightColor = new ColorParameter{value = Color.white};
        
        [Tooltip("The intensity of the first sun. This is the main sun.")]
        public FloatParameter mainSunIntensity = new FloatParameter{value = 1.6f};
        [Tooltip("The intensity of the second sun.")]
        public FloatParameter secondSunIntensity = new FloatParameter{value = 1.5f};
        [Tooltip("The intensity of the third sun.")]
        public FloatParameter thirdSunIntensity = new FloatParameter();

        /// <summary>
        /// Defaults of Vector4.one leave the intensity unscaled unless a profile overrides them.
        /// </summary>
        [Tooltip("How much should the first sun intensity be multiplied based on the rotation of the camera.")]
        public Vector4Parameter mainSunRotationIntensityMultiply = new Vector4Parameter{value = Vector4.one};

        [Tooltip("How much should the second sun intensity be multiplied based on the rotation of the camera.")]
        public Vector4Parameter secondSunRotationIntensityMultiply = new Vector4Parameter{value = Vector4.one};

        [Tooltip("How much should the third sun intensity be multiplied based on the rotation of the camera.")]
        public Vector4Parameter thirdSunRotationIntensityMultiply = new Vector4Parameter{value = Vector4.one};

        [Tooltip("How much should the ambient light be multiplied based on the rotation of the camera.")]
        public Vector4Parameter ambientLightRotationIntensityMultiply = new Vector4Parameter{value = Vector4.one};


        /// <summary>
        /// White is the fallback state for these textures when they are not overridden.
        /// </summary>
        [Tooltip("The texture used by the background.")]
        public TextureParameter backgroundTexture = new TextureParameter{defaultState = TextureParameterDefault.White};
        [Tooltip("The texture used by the background when in free cam mode.")]
        public TextureParameter backgroundCubemap = new TextureParameter{defaultState = TextureParameterDefault.White};
        [Tooltip("The texture used by the background when in free cam mode.")]
        public FloatParameter backgroundCubemapRotation = new FloatParameter{value = 0};
        [ColorUsage(false, true)]
        public ColorParameter backgroundColor = new ColorParameter{value = Color.white};

        public FloatParameter cloudSpeed = new FloatParameter();
    }

    public class LightingPropertiesRenderer : PostProcessEffectRenderer<LightingProperties>
    {
        /// <summary>
        /// Cached property ID, so Render does not look up _Rotation by string on each call.
        /// </summary>
        private static readonly int ROTATION = Shader.PropertyToID("_Rotation");
        private Material _skyboxInstance;

        /// <summary>
        /// Creates one skybox material per renderer; Render assigns it to RenderSettings.skybox and
        /// Release destroys it.
        /// </summary>
        public override void Init()
        {
            base.Init();
            _skyboxInstance = new Material(Shader.Find("Unlit/ScreenSkybox"));
        }

        public override void Release()
        {
            base.Release();
            if(_skyboxInstance)
            {
                // DestroyImmediate works in edit mode as well as play mode, where Destroy cannot
                // be used.
                Object.DestroyImmediate(_skyboxInstance);
            }
        }

        /// <summary>
        /// Nothing is drawn into the context; the effect only updates the global skybox, and
        /// outside play mode it does nothing.
        /// </summary>
        public override void Render(PostProcessRenderContext context)
        {
            if(Application.isPlaying)
            {
                // Flyby mode uses the cubemap, its rotation and the CUBE keyword. Every other mode
                // uses the flat texture with the keyword disabled, so the keyword is cleared
                // whenever the mode changes back.
                if(CameraManager.instance.activeMode.type == CameraModeType.FLYBY)
                {
                    _skyboxInstance.mainTexture = settings.backgroundCubemap;
                    _skyboxInstance.SetFloat(ROTATION, settings.backgroundCubemapRotation);
                    _skyboxInstance.EnableKeyword("CUBE");
                }
                else
                {
                    _skyboxInstance.mainTexture = settings.backgroundTexture;
                    _skyboxInstance.DisableKeyword("CUBE");
                }
                // The background tint applies in both modes.
                _skyboxInstance.color = settings.backgroundColor;
                RenderSettings.skybox = _skyboxInstance;
            }
        }
    }
}
