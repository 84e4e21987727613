/*
 * Migrates version 199 savegames. It adds a camera rotation manager and a season manager. Then,
 * for each Headquarters and HqRelocation component, it turns the saved visuals type and tier into
 * a reference to a matching HeadquartersVisualsConfig asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 199)]
    public class SavegameUpdater199 : SavegameUpdater
    {
        /// <summary>
        /// Maps each visuals enum value to the text that a matching config's asset name must
        /// contain.
        /// </summary>
        private KeyValuePair<HeadquatersVisualsType, string>[] _hqVisualTypeNames =
            new KeyValuePair<HeadquatersVisualsType, string>[]
        {
            new KeyValuePair<HeadquatersVisualsType, string>(HeadquatersVisualsType.DEFAULT, "Default"),
            new KeyValuePair<HeadquatersVisualsType, string>(HeadquatersVisualsType.RURAL, "Rural"),
            new KeyValuePair<HeadquatersVisualsType, string>(HeadquatersVisualsType.LIGHT_INDUSTRY, "LightIndustry"),
            new KeyValuePair<HeadquatersVisualsType, string>(HeadquatersVisualsType.HEAVY_INDUSTRY, "HeavyIndustry"),
        };

        public override void UpdateSavegame(Savegame savegame)
        {
            SavegameUpdaterUtility.AddManager<CameraRotationController>(savegame);
            SavegameUpdaterUtility.AddManager<SeasonManager>(savegame);

            AddUpdater(typeof(Headquarters), UpdateVisuals<Headquarters>);
            AddUpdater(typeof(HqRelocation), UpdateVisuals<HqRelocation>);

            base.UpdateSavegame(savegame);
        }

        private void UpdateVisuals<T>(EntityComponentSaveData buildingData)
        {
            var hqVisualType = SavegameUpdaterUtility.ReadField<T, HeadquatersVisualsType>(buildingData, "_visualsType");
            var hqVisualTier = SavegameUpdaterUtility.ReadField<T, int>(buildingData, "_visualsTier");

            var allVisualsConfigs = GameData.instance.GetAssets<HeadquartersVisualsConfig>();
            foreach (var visualsConfig in allVisualsConfigs)
            {
                // A config matches when its tier equals the saved tier and its name contains the
                // type's text. For example, RURAL at tier 2 picks the first tier-2 config whose
                // name contains Rural.
                if (visualsConfig.tier == hqVisualTier)
                {
                    // First throws InvalidOperationException if the saved enum value has no entry
                    // in the table.
                    var typeName = _hqVisualTypeNames.First(kvp => kvp.Key == hqVisualType).Value;
                    if (visualsConfig.name.Contains(typeName))
                    {
                        SavegameUpdaterUtility.AddField<T>(
                            buildingData,
                            "_visualsTypeConfig",
                            SavegamePrefabIdentifier.Create(visualsConfig)
                        );
                        // Only the first match is stored. When no config matches, the new field is
                        // not added at all.
                        return;
                    }
                }
            }
        }
    }
}
