/*
 * Shared base for building components. It reaches the Building on the same object and common
 * sibling components through LazyComponentRef fields, and settlement and buildingName read through
 * that Building. Subclasses hook into previews and game data loading by overriding the virtual
 * members.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
	public class BuildingBehaviour : MonoBehaviour, IGameDataLoadedListener, ICacheDependencyObject
	{
		public Building building
		{
			get
			{
				return this._building.Get(this);
			}
		}

		public SettlementBase settlement
		{
			get
			{
				return this.building.settlement;
			}
		}

		public string buildingName
		{
			get
			{
				return this.building.buildingName;
			}
		}

		public BuildingLogistics logistics
		{
			get
			{
				return this._logistics.Get(this);
			}
		}

		public BuildingAnalysis analysis
		{
			get
			{
				return this._analysis.Get(this);
			}
		}

		public TechTreeUser techTreeUser
		{
			get
			{
				return this._techTreeUser.Get(this);
			}
		}

		public BuildingTransportManager transport
		{
			get
			{
				return this._transport.Get(this);
			}
		}

		public IProductStorage storage
		{
			get
			{
				return this._storage.Get(this);
			}
		}

		/// <summary>
		/// Defaults to true, so Building.CreateTemporaryVisualization leaves this component out of
		/// previews unless a subclass returns false.
		/// </summary>
		public virtual bool removeOnPreview
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Called on each preview copy after all copies exist; replaceMaterial is the preview's
		/// material, or null.
		/// </summary>
		public virtual void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
		{
		}

		public virtual void OnGameDataLoaded()
		{
		}

		/// <summary>
		/// Resolves only the Building reference ahead of use; the other references are fetched when
		/// first read.
		/// </summary>
		public void CacheDependencies()
		{
			this._building.Get(this);
		}

		private LazyComponentRef<Building> _building;

		private LazyComponentRef<BuildingLogistics> _logistics;

		private LazyComponentRef<BuildingAnalysis> _analysis;

		private LazyComponentRef<TechTreeUser> _techTreeUser;

		private LazyComponentRef<BuildingTransportManager> _transport;

		private LazyComponentRef<IProductStorage> _storage;
	}
}
