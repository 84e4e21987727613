/*
 * Builds a Building from a prototype loaded from Resources, then wires the prototype's components
 * from data. Construct runs first: the base clones the template, and this class caches five
 * components from the clone. LoadData fills the shared fields, then writes UI, topology,
 * restrictions, name format, parking path and connections into those cached components. LoadData
 * therefore must not run before Construct.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[CCMValidationSkip]
	[ContentCreationModel(entityType = typeof(Building))]
	public class CCBuildingModel : CCTemplatedBuildingModelBase
	{
		private const string prototypeResourcePath = "Prototypes/BuildingPrototype";
		public string contextBasedUI = "BuildingPanel";
		public string nameFormat = "%n %i";
		public string[] parkingPathTransforms = {"ParkingSpot"};
		public int topoXMinOffset;
		public int topoXMaxOffset;
		public int topoYMinOffset;
		public int topoYMaxOffset;
		private BuildingTopologyEntry[] toplogyOverride;

		public string[] restrictions;
		public CCCBuildingConnectionManagerModel.Connection[] connections;

		private BuildingConnectionManager connectionManager;
		private BuildingTopology topology;
		private OpenContextBasedUIOnClick contextUi;
		private BuildingPlacementValidator placementValidator;
		private BuildingNameGenerator nameGenerator;

		public override void Construct(ContentCreationContext context)
		{
			base.Construct(context);

			connectionManager = go.GetComponent<BuildingConnectionManager>();
			topology = go.GetComponent<BuildingTopology>();
			contextUi = go.GetComponent<OpenContextBasedUIOnClick>();
			placementValidator = go.GetComponent<BuildingPlacementValidator>();
			nameGenerator = go.GetComponent<BuildingNameGenerator>();
		}


		public override void LoadData()
		{
			base.LoadData();

			contextUi.ui = ContentCreationUtil.ResolveGameDataAsset<ContextBasedUI>(contextBasedUI);

			// With no override tiles, the footprint comes from the four offsets; a non-empty
			// override replaces them entirely.
			if (this.toplogyOverride == null || this.toplogyOverride.Length == 0)
			{
				topology.InitFromRect(topoXMinOffset, topoXMaxOffset, topoYMinOffset, topoYMaxOffset);
			}
			else
			{
				topology.affectedTiles = this.toplogyOverride;
			}

			placementValidator.restrictions = ContentCreationUtil.ResolveGameDataAssets<BuildingPlacementRestriction>(restrictions).ToArray();

			nameGenerator.nameFormat = nameFormat;

			// Each prefix is mapped to a child of the clone, and the Where drops results Unity
			// treats as false. With the single default prefix and no matching child, the parking
			// path is an empty array.
			connectionManager.parkingPath = this.parkingPathTransforms
				.Select(x => Utils.FindChildWithNameStartingWith(go, x))
				.Where(x => x)
				.ToArray();

			// connections must be non-null, since Select throws on a null source.
			connectionManager.connections = connections.Select(x => x.Get()).ToArray();
		}

		protected override ProjectAutomata.Building GetTemplate()
		{
			return Resources.Load<GameObject>(prototypeResourcePath).GetComponent<ProjectAutomata.Building>();
		}
	}
}
