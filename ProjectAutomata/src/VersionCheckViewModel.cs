/*
 * Exposes the version visibility flags from VersionCheck and builds a version label. The label is
 * the game version, then the difficulty preset name, then, for end-game worlds, either a cheat
 * marker or the score modifier as a percentage. Each read of version rebuilds the string with one
 * reused StringBuilder.
 */
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    public class VersionCheckViewModel : MonoBehaviour
    {
        private StringBuilder _versionStringBuilder = new StringBuilder();
        
        public bool isInGameViewModel;
        public DynamicDifficultyOptionPreset difficultyOption;

        public bool mainMenuVersionVisible => VersionCheck.mainMenuVersionVisible;
        public bool inGameVersionVisible => VersionCheck.inGameVersionVisible;
        public bool notUpToDateWarningVisible => VersionCheck.notUpToDateWarningVisible;

        public string version
        {
            get
            {
                UpdateVersionString();
                return _versionStringBuilder.ToString();
            }
        }

        public bool isEduVersion => false;

        private void UpdateVersionString()
        {
            _versionStringBuilder.Clear();

            GameVersion gv = GameVersion.Get();

            _versionStringBuilder.Append(gv.ToString());

            // Without a parameters manager the label is just the version.
            if (!ManagerBehaviour<GameParametersManager>.instance)
                return;

            DifficultyParameters dp = ManagerBehaviour<GameParametersManager>.instance.difficulty;

            // An index outside the preset names, such as a negative one, adds no name.
            if (dp.presetIndex >= 0 && dp.presetIndex < difficultyOption.valueNames.Length)
            {
                _versionStringBuilder.Append(" - ");
                _versionStringBuilder.Append(difficultyOption.valueNames[dp.presetIndex]);
            }

            // The cheat marker and the score are only added for end-game worlds.
            if (!ManagerBehaviour<GameParametersManager>.instance.world.endGame)
                return;

            if (ManagerBehaviour<EndGameManager>.instance.usedCheats || ManagerBehaviour<ScenarioManager>.instance.usedCheats)
            {
                _versionStringBuilder.Append(" - CH");
                return;
            }

            _versionStringBuilder.Append(" - ");
            // Truncated: a modifier of 1.25 shows "125%" and 0.999 shows "99%".
            _versionStringBuilder.Append((int)(dp.scoreModifier * 100));
            _versionStringBuilder.Append("%");
        }
    }
}
