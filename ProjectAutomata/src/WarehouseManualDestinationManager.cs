/*
 * Manual destination manager for a building with modules: each module carrying a
 * ManualDestinationSource becomes a source. Sources are added when modules are built and removed
 * when modules are removed. All of them are added from the existing modules after a savegame
 * loads, or when the world becomes ready in a new game. Source prefabs for a multi-module owner
 * are found by scanning every building asset in that owner's prefab category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class WarehouseManualDestinationManager : ManualDestinationManager
{
    [SerializeField]
    private SVGImporter.SVGAsset _graphIcon;

    void OnModuleBuilt(Module module)
    {
        var comp = module.GetComponent<ManualDestinationSource>();
        if (comp)
        {
            AddSource(comp);
        }
    }

    void OnModuleRemove(Module module)
    {
        var comp = module.GetComponent<ManualDestinationSource>();
        if (comp)
        {
            RemoveSource(comp);
        }
    }

    void LoadAllSources()
    {
        foreach (var module in building.moduleOwner.modules)
        {
            var comp = module.GetComponent<ManualDestinationSource>();
            if (comp)
            {
                AddSource(comp);
            }
        }
    }

    public override SVGImporter.SVGAsset graphIcon => _graphIcon;

    protected override void Awake()
    {
        // The module events are subscribed before base.Awake runs.
        building.moduleOwner.onModuleBuilt += OnModuleBuilt;
        building.moduleOwner.onModuleRemoved += OnModuleRemove;

        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Unity's bool check skips unsubscribing when the module owner is already gone.
        if (building.moduleOwner)
        {
            building.moduleOwner.onModuleBuilt -= OnModuleBuilt;
            building.moduleOwner.onModuleRemoved -= OnModuleRemove;
        }
    }

    public override List<ManualDestinationSource> GetSourcePrefabs(List<ManualDestinationSource> pre = null)
    {
        ListPool<ManualDestinationSource>.GetIfNull(ref pre);
        var multi = building.moduleOwner as MultiModuleOwner;
        // For any other owner the list is returned unchanged.
        if (multi)
        {
            // We need to find our source prefabs ourselves
            // because the buildings will have been moved to inventory when this is called
            // so we can't ask for the prefabs to the module owner
            foreach (var prefabObj in GameData.instance.GetAssetsRO(typeof(Building)))
            {
                var prefab = (Building)prefabObj;
                if (prefab.category.IsInCategory(multi.prefabsCategory))
                {
                    var comp = prefab.GetComponent<ManualDestinationSource>();
                    if (comp)
                    {
                        pre.Add(comp);
                    }
                }
            }
        }
        
        return pre;
    }

    public override void AfterSavegameLoad()
    {
        // Sources are added before the base load step runs.
        LoadAllSources();
        
        base.AfterSavegameLoad();
    }

    public override void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
        // Loaded games add their sources in AfterSavegameLoad, so they are not added twice here.
        if (!isLoadedFromSavegame)
        {
            LoadAllSources();
        }
        
        base.OnWorldBecameReady(isLoadedFromSavegame);
    }
}
