/*
 * Data asset describing one terraforming action for the construction bar: its text, icon and sort
 * order, which of two kinds it is, the resource node or terraforming mode it refers to, and a
 * scenarioEditingOnly flag.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Terraforming Construction Bar Action", menuName = "Rise of Industry/UI/Construction Bar/Terraforming Action")]
    public class TerraformingAction : ScriptableObject
    {
        public enum Type { ENABLE_RESOURCE_CREATION, ENABLE_TERRAFORMING_MODE }

        public string name;
        public string description;
        public ThemedSprite icon;

        public int uiOrder;

        public Type type;

        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode node;
        public TerraformingMode mode;

        public bool scenarioEditingOnly;
    }
}
