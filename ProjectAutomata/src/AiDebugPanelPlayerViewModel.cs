/*
 * Holds one AI player row for the debug panel with two colours; color picks between them from the
 * selected flag, which AiDebugPanelViewModel.SelectPlayer sets on exactly one row.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class AiDebugPanelPlayerViewModel
    {
        public AiPlayer player { get; }
        public Color normalColor { get; }
        public Color selectedColor { get; }
        public bool selected { get; set; }
        public Color color => selected ? selectedColor : normalColor;
        
        public string playerName => player?.actorName;

        public AiDebugPanelPlayerViewModel(AiPlayer player, Color normalColor, Color selectedColor)
        {
            this.player = player;
            this.normalColor = normalColor;
            this.selectedColor = selectedColor;
        }
    }
}
