/*
 * Provides a drag-to-demolish mode. While the left button is held, the start and end tiles define
 * a rectangle; the active player's demolishables inside it are gathered, highlighted and their
 * refund summed, all rebuilt every frame. On release, the selection is demolished at once or sent
 * through a confirmation popup, whose answer arrives in OnPopupClosed. While the popup is visible,
 * Update skips all input so the selection cannot change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class DemolishBuildMode : EditMode
	{
		/// <summary>
		/// Awake also sets _instance, so the FindObjectOfType lookup only runs if the property is
		/// read before Awake.
		/// </summary>
		new public static DemolishBuildMode instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<DemolishBuildMode>();
				}
				return _instance;
			}
		}
		private static DemolishBuildMode _instance;

		#region Properties

		public Color hoverHighlightColor = Color.red;

		public float hoverHighlightThickness = 0.025f;

		public ConfirmationPopup popup;

		public Material demolishMaterial;

		public Material overdrawDemolishMaterial;

		/// <summary>
		/// startTile and endTile are -1 when no drag is in progress. Several methods reset them to
		/// that value.
		/// </summary>
		[Header("Debug")]
		public int startTile = -1;
		public int endTile = -1;
		public int debugStartX = -1;
		public int debugStartY = -1;
		public int debugEndX = -1;
		public int debugEndY = -1;
		private List<IDemolishable> currentlySelectedObjects = new List<IDemolishable>();
		[SerializeField]
		private List<int> currentlySelectedTiles = new List<int>();

		/// <summary>
		/// Empty object created on each enable and destroyed on disable. During a drag it is placed
		/// above the end tile.
		/// </summary>
		private GameObject tooltipContext;

		/// <summary>
		/// Sum of refunds for the current selection. Whether it is above zero decides if a
		/// confirmation popup is needed.
		/// </summary>
		private double currentlySelectedRefund;
		#region Lifecycle

		protected override void Awake()
		{
			base.Awake();

			_instance = this;

			if (popup)
			{
				popup.popupClosed += OnPopupClosed;
			}
		}

		public override void OnEnable()
		{
			base.OnEnable();

			startTile = -1;
			endTile = -1;
			
			tooltipContext = new GameObject("TooltipContext");
		}

		public override void OnDisable()
		{
			base.OnDisable();

			startTile = -1;
			endTile = -1;
			ClearPreview();
			currentlySelectedObjects.Clear();

			if (popup.visible && popup.context == this)
			{
				popup.Cancel();
			}
			
			Destroy(tooltipContext);
		}

		#endregion
		
		/// <summary>
		/// While the popup is open, the base Update is skipped too, so right-click does not stop
		/// the mode and highlights are not refreshed.
		/// </summary>
		public override void Update()
		{
			if (popup && popup.visible)
			{
				return;
			}
			base.Update();
			
			foreach (var obj in currentlySelectedObjects)
			{
				obj.demolishableRenderer.UpdateHighlightRenderer();
			}
		}
		#endregion

		#region Logic
		
		protected override void UpdateInput()
		{
			// do not start demolish if over ui
			if (Utils.IsPointerOverUI() || InputManager.IsInputLocked || !ManagerBehaviour<DemolishManager>.instance.AllowDemolish())
			{
				return;
			}
			
			if (Input.GetMouseButton(0))
			{
				DoDragging();

				// The selection is rebuilt each frame while dragging. DestroyDemolishable is
				// called on each previously selected object, then the list is refilled from the
				// current rectangle and each new entry is highlighted.
				if (startTile != -1 && endTile != -1)
				{
					currentlySelectedTiles.Clear();
					Tile.GetAllTilesRect(startTile, endTile, currentlySelectedTiles, null);
					
					// This is because onDisable gets called earlier then it should to clean the tooltips
					// so this tries to deselect them and gets an invalid reference.
					foreach (var obj in currentlySelectedObjects)
					{
						var asMono = obj as MonoBehaviour;
						if (asMono != null && !asMono)
						{
							Debug.LogError("Destroyed game object found in selected demolishables list!");
							continue;
						}
						obj.DestroyDemolishable();
					}
					currentlySelectedObjects.Clear();
					ManagerBehaviour<DemolishManager>.instance.GetDemolishables(Player.activeActor, currentlySelectedTiles, currentlySelectedObjects);
					foreach (var obj in currentlySelectedObjects)
					{
						OnObjectWasSelected(obj);
					}

					currentlySelectedRefund = 0;

					for (var i = 0; i < currentlySelectedObjects.Count; i++)
					{
						// A building still in the build-undo stack counts its full paid amount;
						// everything else counts its refundAmount. Example: an undoable building
						// paid 100 plus a road refunding 5 gives 105.
						var asBuilding = currentlySelectedObjects[i] as Building;

						if (asBuilding && ManagerBehaviour<BuildModeUndo>.instance.IsInStack(asBuilding))
						{
							currentlySelectedRefund += asBuilding.paidToBuildAmount;
						}
						else
						{
							currentlySelectedRefund += currentlySelectedObjects[i].refundAmount;
						}
					}
				}
			}
			else
			{
				// Releasing the button after a drag started ends it; releasing without a drag does
				// nothing.
				if (startTile != -1)
				{
					EndDragging();
				}
			}
		}
		
		protected override void _Update()
		{	
			// The tooltip is closed whenever no drag is in progress.
			if (startTile == -1 || endTile == -1)
			{
				SimpleTooltip.CloseTooltip();
			}
		}

		protected override object GetGameAction()
		{
			return null;
		}

		private void DoDragging()
		{
			if (startTile == -1)
			{
				startTile = GetCurrentTile(0); // tried to set padding to 1 so i don't have y issues but then we can't click the NW-most tile
				// think it's fine though? development walls get pinched on side but whatever.
			}

			endTile = GetCurrentTile(0);

			var tileCenter = Tile.GetPositionTileCenter(endTile);
			tileCenter.y = 4.8f;
			tooltipContext.transform.position = tileCenter;
		}

		/// <summary>
		/// Clamps the mouse tile to padding..World.Size-1-padding on each axis. Example: with
		/// padding 0 on a map of size 256, a mouse x of -3 becomes 0 and 300 becomes 255.
		/// </summary>
		private int GetCurrentTile(int padding)
		{
			var tilePos = Vector2Int.zero;
			tilePos.x = Mathf.Clamp(MousePos.tileX, padding, World.Size - 1 - padding);
			tilePos.y = Mathf.Clamp(MousePos.tileY, padding, World.Size - 1 - padding);

			return Tile.GetIndex(tilePos);
		}

		private void EndDragging()
		{
			// The popup is shown only if one is assigned, the refund is above zero and the
			// demolish confirmation option is on. Otherwise the selection is demolished right
			// away.
			if (popup && currentlySelectedRefund > 0 && GameOptions.demolishConfirmation) // don't ask if no refund
			{	
				EnableConfirmationPopup();
				return;
			}

			DoDemolish();
		}
		
		private void DoDemolish()
		{
			// Highlights are removed before demolishing, and static batching regions are rebuilt
			// afterwards.
			ClearPreview();
			Demolish.All(currentlySelectedObjects, Player.activeActor);
			currentlySelectedObjects.Clear();
			ManagerBehaviour<StaticBatching>.instance.UpdateAllRegions();
		}
		
		private void OnObjectWasSelected(IDemolishable obj)
		{
			obj.demolishableRenderer?.OnEnableHighlight();
		}

		private void OnObjectWasDeselected(IDemolishable obj)
		{
			obj.demolishableRenderer?.OnDisableHighlight();
		}

		private void EnableConfirmationPopup()
		{
			// The popup is placed at the average position of the selected objects that have a
			// visualization and need a popup.
			Vector3 averagePosition = Vector3.zero;

			int count = 0;
			
			foreach (var demolishable in currentlySelectedObjects)
			{
				if (!Equals(demolishable.visualization, null) && demolishable.requiresPopup)
				{
					averagePosition += demolishable.visualization.transform.position;
					count++; // this only counts buildings that will have a popup rendered in world.
				}
			}

			averagePosition /= count;
			
			
			popup.Show(this, averagePosition, (int) currentlySelectedRefund);
		}

		/// <summary>
		/// When the popup is cancelled, highlights are removed and the selection is dropped without
		/// demolishing anything.
		/// </summary>
		private void OnPopupClosed(bool confirmed)
		{
			if (!confirmed)
			{
				ClearPreview();
				currentlySelectedObjects.Clear();
				return;
			}
			
			DoDemolish();
		}
		
		/// <summary>
		/// Removes highlights and resets the drag but leaves the list intact. Callers clear
		/// currentlySelectedObjects themselves where needed.
		/// </summary>
		private void ClearPreview()
		{
			foreach (var obj in currentlySelectedObjects)
			{
				obj.demolishableRenderer.OnDisableHighlight();
			}

			startTile = -1;
			endTile = -1;
		}
		#endregion

	}
}
