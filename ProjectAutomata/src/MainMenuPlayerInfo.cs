/*
 * Builds the player colour choices from the PlayerColors asset and keeps the chosen index in
 * GameOptions. The chosen name is kept there too. OnEnable rebuilds the list and marks the stored
 * index, and OnColorSelected moves that mark and writes the new index back.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuPlayerInfo : MonoBehaviour
	{
		public class PlayerColorInfo
		{
			public Color color;

			public bool isSelected;
		}

		private const string COLOR_NAME = "PlayerColors";

		private PlayerColorInfo _selectedColor;

		public List<PlayerColorInfo> playerColors { get; } = new List<PlayerColorInfo>();

		public Color playerColor {
			get {
				// A stored index past the end of the list, such as 5 with four colours, falls back
				// to white.
				if (GameOptions.playerColorIndex >= playerColors.Count) {
					return Color.white;
				}
				return playerColors[GameOptions.playerColorIndex].color;
			}
		}

		public string playerName {
			get {
				return GameOptions.playerName;
			}
			set {
				GameOptions.playerName = value;
			}
		}

		private void OnEnable() {
			playerColors.Clear();
			Color[] colors = GameData.instance.GetAsset<PlayerColors>(COLOR_NAME).colors;
			for (int i = 0; i < colors.Length; i++) {
				playerColors.Add(new PlayerColorInfo {
					color = colors[i],
					isSelected = (i == GameOptions.playerColorIndex)
				});
			}
			// Null when the stored index matches no colour, which OnColorSelected allows for.
			_selectedColor = playerColors.Find((PlayerColorInfo pc) => pc.isSelected);
		}

		public void OnColorSelected(PlayerColorInfo colorInfo) {
			if (_selectedColor != null) {
				_selectedColor.isSelected = false;
			}

			_selectedColor = colorInfo;
			// Passing null only clears the current mark and leaves the stored index as it was.
			if (_selectedColor != null) {
				GameOptions.playerColorIndex = playerColors.IndexOf(colorInfo);
				_selectedColor.isSelected = true;
			}
		}
	}
}
