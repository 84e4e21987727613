/*
 * Colours an asset type entry from a UISkin and reports its selection. Start applies the text
 * colour and both background colours once. SelectAssetType raises OnAssetTypeSelected both when
 * selecting and when deselecting, then switches only the text colour.
 */
namespace ProjectAutomata {
    using RuntimeInspectorNamespace;
    using SVGImporter;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    
    public class RuntimeAssetType : MonoBehaviour {


		[SerializeField]
		private UISkin _uiSkin;

		[SerializeField]
		private SVGImage _backgournd;

		[SerializeField]
		private SVGImage _selectedBackground;

		[SerializeField]
		private TextMeshProUGUI _text;

		private void Start()
		{
			_text.color = _uiSkin.TextColor;
			_backgournd.color = _uiSkin.BackgroundColor;
			_selectedBackground.color = _uiSkin.SelectedItemBackgroundColor;
		}

		/// <summary>
		/// The event fires before the colour changes, whatever the value of select.
		/// </summary>
		public void SelectAssetType(bool select)
		{
			OnAssetTypeSelected.Invoke();
			_text.color = select ? _uiSkin.SelectedItemTextColor : _uiSkin.TextColor;
		}

		[System.Serializable]
		public class AssetTypeSelectedEvent : UnityEvent{ }

		public AssetTypeSelectedEvent OnAssetTypeSelected;
	}

}
