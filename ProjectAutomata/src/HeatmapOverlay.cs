/*
 * Tints a connectivity network with traffic heat by swapping the network's materials to a heatmap
 * shader while the overlay is shown. Initialize builds a float texture and records each material's
 * original shader. Fading in switches every material to the overlay shader, and the originals come
 * back only after fading out ends. While visible, Update reloads the texture from the heatmap
 * manager's raw data once per secondsToUpdate of unscaled time, then pushes texture, colours and
 * alpha to the materials.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class HeatmapOverlay : MapOverlayBase
	{
		public Shader shader;
		public Color hotColor;
		public Color coldColor;
		
		[NonLocalizedField]
		public string networkName;
		
		[Range(0f, 1f)]
		public float alpha;
		public bool isLinear;
		public bool preserveLuminocity;

		private Material[] _materials;
		private Texture2D _heatTexture;
		private float _updateTimer;
		private float _updateInterval = 1f;
		private TrafficHeatmapManager _heatmapManager;
		private ConnectivityNetworkLayer _layer;
		private Shader[] _shaderCache;

		public override void Initialize()
		{
			base.Initialize();

			_heatmapManager = ManagerBehaviour<TrafficHeatmapManager>.instance;
			// Without a heatmap manager nothing is built, and the two fade callbacks return early
			// on the same check.
			if (!_heatmapManager)
			{
				return;
			}
			
			// World.Size texels on each side, one float channel; isLinear chooses bilinear
			// blending over hard point-sampled texel edges.
			_heatTexture = new Texture2D(World.Size, World.Size, TextureFormat.RFloat, false)
			{
				filterMode = isLinear ? FilterMode.Bilinear : FilterMode.Point
			};

			_updateInterval = _heatmapManager.secondsToUpdate;
			var connectivityNetwork = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(networkName);
			_layer = connectivityNetwork.realityLayer;
			var materialsToOverride = _layer.viz.GetProcessedMaterials();
			_materials = materialsToOverride.ToArray();
			// Parallel to _materials by index, so OnFadeFinished can give material i back its own
			// shader.
			_shaderCache = _materials.Select(m => m.shader).ToArray();
			UpdateMaterials();
		}

		protected override void OnFadeStarted(FadeType fadeType)
		{
			if (fadeType == FadeType.FadingIn)
			{
				if (!_heatmapManager)
				{
					return;
				}
				
				for (var i = 0; i < _materials.Length; i++)
				{
					var material = _materials[i];
					material.shader = shader;
				}

				// Zeroing the timer makes the next visible Update refresh the texture at once
				// rather than a full interval later.
				_updateTimer = 0f;
			}
		}
		
		protected override void OnFadeFinished(FadeType fadeType)
		{
			if (fadeType == FadeType.FadingOut)
			{
				if (!_heatmapManager)
				{
					return;
				}
				
				for (var i = 0; i < _materials.Length; i++)
				{
					var material = _materials[i];
					material.shader = _shaderCache[i];
				}
			}
		}

		protected override void FadeUpdate(FadeType fadeType, float fade)
		{
			for (var i = 0; i < _materials.Length; i++)
			{
				var material = _materials[i];
				material.SetFloat("_Alpha", alpha * fade);
			}
		}

		protected override void Update()
		{
			base.Update();

			if (!isVisible)
			{
				return;
			}
			
			_updateTimer -= Time.unscaledDeltaTime;
			if (_updateTimer < 0f)
			{
				_updateTimer = _updateInterval;
				_heatTexture.LoadRawTextureData(_heatmapManager.heatmapData);
				_heatTexture.Apply();
				UpdateMaterials();
			}
		}

		private void UpdateMaterials()
		{
			for (var i = 0; i < _materials.Length; i++)
			{
				var material = _materials[i];
				material.SetTexture("_OverlayTex", _heatTexture);
				material.SetColor("_MinColor", coldColor);
				material.SetColor("_MaxColor", hotColor);
				material.SetInt("_PreserveLuminocity", preserveLuminocity ? 1 : 0);
				// During a fade, FadeUpdate owns _Alpha; writing the full alpha here would make
				// the fade jump.
				if (!isFading)
				{
					material.SetFloat("_Alpha", alpha);
				}
			}
		}
	}
}
