/*
 * Wraps one ConstructionBarCommand for UI data binding, exposing its name, tooltip, icon, size and
 * state, and runs it as a non-hotkey execution.
 */
using SVGImporter;

namespace ProjectAutomata
{
    public class ConstructionBarCommandViewModel
    {
        private string _commandName;
        public ConstructionBarCommand command { get; set; }
        /// <summary>
        /// The upper-cased name is computed on first read and cached; an empty name is recomputed
        /// on each read.
        /// </summary>
        public string commandName => !string.IsNullOrEmpty(_commandName) ? _commandName : (_commandName = command.commandName.ToUpper());
        public string tooltip => command.cachedTooltip;
        public bool executable => command.executable;
        public SVGAsset svgIcon => (SVGAsset)(ThemedAsset<SVGAsset>)command.svgIcon;
        public float iconWidth => command.iconSize.x;
        public float iconHeight => command.iconSize.y;
        public bool isEnabled => command.IsEnabled();
        public bool isActive => command.IsActive();
        public void Execute() { command.Execute(fromHotkey: false); }
    }
}
