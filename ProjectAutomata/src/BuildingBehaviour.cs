using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
	// Token: 0x02000196 RID: 406
	public class BuildingBehaviour : MonoBehaviour, IGameDataLoadedListener, ICacheDependencyObject
	{
		// Token: 0x17000432 RID: 1074
		// (get) Token: 0x06002974 RID: 10612 RVA: 0x0000BAB5 File Offset: 0x00009CB5
		public Building building
		{
			get
			{
				// Resolved lazily from the same GameObject.
				return this._building.Get(this);
			}
		}

		// Token: 0x17000433 RID: 1075
		// (get) Token: 0x06002975 RID: 10613 RVA: 0x000FA0EA File Offset: 0x000F82EA
		public SettlementBase settlement
		{
			get
			{
				// Passes through to the Building, so it reflects ownership and settlement changes
				// on that Building.
				return this.building.settlement;
			}
		}

		// Token: 0x17000434 RID: 1076
		// (get) Token: 0x06002976 RID: 10614 RVA: 0x000FA0F7 File Offset: 0x000F82F7
		public string buildingName
		{
			get
			{
				return this.building.buildingName;
			}
		}

		// Token: 0x17000435 RID: 1077
		// (get) Token: 0x06002977 RID: 10615 RVA: 0x000FA104 File Offset: 0x000F8304
		public BuildingLogistics logistics
		{
			get
			{
				return this._logistics.Get(this);
			}
		}

		// Token: 0x17000436 RID: 1078
		// (get) Token: 0x06002978 RID: 10616 RVA: 0x000FA111 File Offset: 0x000F8311
		public BuildingAnalysis analysis
		{
			get
			{
				return this._analysis.Get(this);
			}
		}

		// Token: 0x17000437 RID: 1079
		// (get) Token: 0x06002979 RID: 10617 RVA: 0x000FA11F File Offset: 0x000F831F
		public TechTreeUser techTreeUser
		{
			get
			{
				return this._techTreeUser.Get(this);
			}
		}

		// Token: 0x17000438 RID: 1080
		// (get) Token: 0x0600297A RID: 10618 RVA: 0x000FA12D File Offset: 0x000F832D
		public BuildingTransportManager transport
		{
			get
			{
				return this._transport.Get(this);
			}
		}

		// Token: 0x17000439 RID: 1081
		// (get) Token: 0x0600297B RID: 10619 RVA: 0x000FA13B File Offset: 0x000F833B
		public IProductStorage storage
		{
			get
			{
				return this._storage.Get(this);
			}
		}

		// Token: 0x1700043A RID: 1082
		// (get) Token: 0x0600297C RID: 10620 RVA: 0x00002A1C File Offset: 0x00000C1C
		public virtual bool removeOnPreview
		{
			get
			{
				// Defaults to true. Subclasses must override this to be copied into placement
				// previews.
				return true;
			}
		}

		// Token: 0x0600297D RID: 10621 RVA: 0x000020F4 File Offset: 0x000002F4
		public virtual void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
		{
		}

		// Token: 0x0600297E RID: 10622 RVA: 0x0003D980 File Offset: 0x0003BB80
		public virtual void OnGameDataLoaded()
		{
		}

		// Token: 0x0600297F RID: 10623 RVA: 0x000FA149 File Offset: 0x000F8349
		public void CacheDependencies()
		{
			// Only the Building link is resolved early; the other references stay lazy.
			this._building.Get(this);
		}

		// Token: 0x04000886 RID: 2182
		private LazyComponentRef<Building> _building;

		// Token: 0x04000887 RID: 2183
		private LazyComponentRef<BuildingLogistics> _logistics;

		// Token: 0x04000888 RID: 2184
		private LazyComponentRef<BuildingAnalysis> _analysis;

		// Token: 0x04000889 RID: 2185
		private LazyComponentRef<TechTreeUser> _techTreeUser;

		// Token: 0x0400088A RID: 2186
		private LazyComponentRef<BuildingTransportManager> _transport;

		// Token: 0x0400088B RID: 2187
		private LazyComponentRef<IProductStorage> _storage;
	}
}
