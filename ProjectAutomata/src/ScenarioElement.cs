/*
 * Base class for scenario objectives and constraints, whose text and icon come from their
 * category.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ScenarioElement : ScriptableObject
    {
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory category;

        public abstract int CalculateScore();

        public virtual bool pollingEnabled => false;

        public virtual string GetDescription() => category.uiDescriptionFormat;

        public virtual SVGAsset GetIcon() => (SVGAsset)(ThemedAsset<SVGAsset>)category?.svgIcon;

        /// <summary>
        /// Returns an empty status when no category is assigned.
        /// </summary>
        public virtual string GetStatus() => category ? category.uiStatusFormat : "";
    }
}
