/*
 * Creates a building panel module by cloning a content prefab and attaching a new
 * BuildingPanelModule. It then fills that module with a name, icon, order and two rule lists. Each
 * rule model read from data is converted through its Get method into the module's own rule type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(BuildingPanelModule))]
	public class CCBuildingPanelModuleModel: CCGameObjectEntityModel<BuildingPanelModule>
	{
		/// <summary>
		/// Base for both rule models, carrying the player-ownership flag that each Get copies
		/// across.
		/// </summary>
		public class ModuleRule
		{
			public bool onlyPlayerOwned;
		}

		public class ModuleTypeRule: ModuleRule
		{
			public string typeName;
			public bool typeInheritance;

			public BuildingPanelModule.ModuleTypeRule Get() =>
				new BuildingPanelModule.ModuleTypeRule()
				{
					onlyPlayerOwned = this.onlyPlayerOwned,
					typeName = this.typeName,
					typeInheritance = this.typeInheritance
				};
		}
		
		public class ModulePrefabRule: ModuleRule
		{
			public string prefab;

			public BuildingPanelModule.ModulePrefabRule Get() =>
				new BuildingPanelModule.ModulePrefabRule()
				{
					onlyPlayerOwned = this.onlyPlayerOwned,
					prefab = ContentCreationUtil.ResolveGameDataAsset<ProjectAutomata.Building>(prefab)
				};
		}

		public string moduleName;
		public ModuleTypeRule[] typeRules;
		public ModulePrefabRule[] prefabRules;
		public string icon;
		public int uiOrder;
		public string contentPrefab;

		public override void Construct(ContentCreationContext context)
		{
			var prefab = ContentCreationUtil.ResolveAsset<GameObject>(contentPrefab);
			go = Object.Instantiate(prefab);
			// Keeping the prefab's name avoids the "(Clone)" suffix Unity gives instantiated
			// objects.
			go.name = prefab.name;
			// With worldPositionStays false, the clone keeps its local transform values under the
			// prefabs folder.
			go.transform.SetParent(CachedManagerBehaviour<ModLoader>.instance.prefabsFolder.transform, false);
			obj = go.AddComponent<BuildingPanelModule>();
			context.loadedObjects.Add(obj);
		}

		public override void LoadData()
		{
			obj.moduleName = moduleName;
			// Missing rule arrays become empty lists, so after loading neither rule list is null.
			obj.typeRules = typeRules?.Select(x => x.Get()).ToList() ?? new List<BuildingPanelModule.ModuleTypeRule>();
			obj.prefabRules = prefabRules?.Select(x => x.Get()).ToList() ?? new List<BuildingPanelModule.ModulePrefabRule>();
			obj.icon = ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(icon);
			obj.uiOrder = uiOrder;
		}
	}
}
