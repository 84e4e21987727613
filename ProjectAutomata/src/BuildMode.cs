/*
 * Base class for placement modes. Each frame, _Update asks the subclass to Validate, prices the
 * result with GetBuildCost and shows either the cost or an error in the tooltip. It then tints the
 * preview through UpdatePreview and calls Finish once IsBuildingRequested is true and the player
 * can pay. While the mode is enabled, the shared materials of the listed resource visualizations
 * are faded, and they return to opaque when it is disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Actually implementing this class:
	///
	/// - GetBuildCost
	/// - Finish
	/// - UpdatePreview
	/// - Validate
	///
	/// You also need to override Pay if you want to implement a separate payment plan for money (non-instanced building mode).
	/// </summary>
	public abstract class BuildMode : EditMode
	{
		protected abstract string billDescription { get; }
		protected abstract void UpdatePreview(bool valid);
		protected abstract BuildingValidationResponse Validate(out string str);
		protected abstract double GetBuildCost();
		protected abstract void Finish();

		/// <summary>
		/// Moves money from the active player to the State's money agent under the infrastructure
		/// category; a zero cost or a missing MoneyManager skips the transfer.
		/// </summary>
		protected virtual void Pay(double calculatedCost)
		{
			if(calculatedCost != 0 && ManagerBehaviour<MoneyManager>.instance)
			{
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), calculatedCost, ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory, World.Pos(MousePos.tileIndex));
			}
		}

		#region Resource visualization

		[GameDataObjectProperty(typeof(ResourceNode))] 
		public List<ResourceNode> resourcesToFade;

		[Range(0,1)]
		public float resourcesToFadeAlphaWhenBuilding = 0.25f;

		private List<Material> _materialsToFade = new List<Material>();

		/// <summary>
		/// A material used by several renderers is listed once per use, which only repeats the same
		/// change later. Both pooled lists, including the one GetAllVisualizations returns, are
		/// handed back to ListPool.
		/// </summary>
		private void InitializeMaterialsToFadeCache()
		{
			List<Renderer> renderCache = ListPool<Renderer>.Get();
			foreach (ResourceNode node in resourcesToFade)
			{
				List<GameObject> goCache = ManagerBehaviour<ThemeManager>.instance.theme.GetVisualizationProvider(node).GetAllVisualizations();
				foreach (GameObject go in goCache)
				{
					renderCache.Clear();
					go.GetComponentsInChildren(renderCache);
					foreach (Renderer render in renderCache)
					{
						foreach(Material m in render.sharedMaterials)
						{
							_materialsToFade.Add(m);
						}
					}
				}
				ListPool<GameObject>.Return(goCache);
			}
			ListPool<Renderer>.Return(renderCache);
		}
		#endregion

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			InitializeMaterialsToFadeCache();
		}

		public override void OnEnable()
		{
			base.OnEnable();
			// These are shared materials, so every object that uses them fades, not just one
			// instance.
			foreach(Material m in _materialsToFade)
			{
				StandardShaderUtils.ChangeRenderMode(m, StandardShaderUtils.BlendMode.Fade);
				Color c = m.color;
				m.color = new Color(c.r, c.g, c.b, resourcesToFadeAlphaWhenBuilding);
			}
		}

		public override void OnDisable()
		{
			base.OnDisable();
			foreach(Material m in _materialsToFade)
			{
				StandardShaderUtils.ChangeRenderMode(m, StandardShaderUtils.BlendMode.Opaque);
			}
			SimpleTooltip.CloseTooltip();
		}

		protected override void _Update()
		{
			string str;
			BuildingValidationResponse response = Validate(out str);
			if(response != BuildingValidationResponse.CANNOT_PLACE)
			{
				double cost = GetBuildCost();
				// The cost tooltip is set first; a validation message or the cannot-afford text
				// set below replaces it in the same frame.
				UpdateTooltipMessage(cost);
				bool canPay = Player.activeActor.Get<IMoneyAgent>().CanPay(cost);
				// The preview shows as invalid when the player cannot pay, even if the placement
				// itself is valid.
				UpdatePreview(canPay);
				if (canPay)
				{
					if (IsBuildingRequested())
					{
						Finish();
					}
					else if (!string.IsNullOrEmpty(str))
					{
						UpdateTooltip(str);
					}
				}
				else
				{
					UpdateTooltip(LocalizedTextTable.instance.cannotAfford);
				}
			}
			else
			{
				// CANNOT_PLACE without a message closes the tooltip and leaves the preview tint
				// unchanged.
				if (!string.IsNullOrEmpty(str))
				{
					UpdatePreview(false);
					UpdateTooltip(string.Format(LocalizedTextTable.instance.invalidPlacement, str));
				}
				else
				{
					SimpleTooltip.CloseTooltip();
				}
			}
		}

		protected virtual void UpdateTooltipMessage(double buildCost)
		{
			UpdateTooltip(Currency.ToString(buildCost));
		}

		protected virtual bool IsBuildingRequested()
		{
			// The base mode commits on the frame the left button goes down outside the UI.
			return Input.GetMouseButtonDown(0) && !Utils.IsPointerOverUI();
		}
	}
}
