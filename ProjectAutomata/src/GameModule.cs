/*
 * ScriptableObject asset that describes one game module: the id GameModuleRepository uses as its
 * lookup key, its names, standardComposition, theme, assistant campaign, currency formatter and
 * workshop title prefix.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Game Module")]
    public class GameModule : ScriptableObject
    {
        public string id;
        [NonLocalizedField] public string displayName;
        [NonLocalizedField] public string shortName;
        public WGComposition standardComposition;
        [GameDataObjectProperty(typeof(Theme))]
        public Theme theme;
        public CampaignConfig assistantCampaign;
        public CurrencyFormatter currencyFormatter;
        public string workshopTitlePrefix = "";
    }
}
