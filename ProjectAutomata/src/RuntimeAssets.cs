/*
 * Asset browser that lists two categories: game data assets from GameData and art assets from the
 * mod loader's asset loader. Fill rebuilds one row per asset for both categories. Only the current
 * category is shown, narrowed by the search text. Selecting a row previews the asset through the
 * drawer. GameObjects are then added to a hierarchy pseudo scene, and any other object is opened
 * in the inspector.
 */
using System.Collections.Generic;
using System.Linq;

using RuntimeInspectorNamespace;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RuntimeAssets : MonoBehaviour
    {
        public enum AssetType
        {
            Art, GameData
        }

        /// <summary>
        /// The category currently shown; Filter uses it to decide which rows stay visible.
        /// </summary>
        private AssetType assetType = AssetType.GameData;

        [SerializeField] private RectTransform             _content;
        [SerializeField] private GameObject                _elementPrefab    = null;
        [SerializeField] private RuntimeHierarchy          _runtimeHierarchy = null;
        [SerializeField] private RuntimeInspector          _runtimeInspector = null;
        [SerializeField] private RuntimeAssetDrawer        _runtimeDrawer    = null;
        [SerializeField] private UISkin                    _uiSkin           = null;
        [SerializeField] private Image                     _background       = null;
        [SerializeField] private Image                     _scrolllbar       = null;
        [SerializeField] private TMP_InputField            _field            = null;
        [SerializeField] private ToggleGroup               _group            = null;

        private void Start()
        {
            _background.color          = _uiSkin.BackgroundColor;
            _scrolllbar.color          = _uiSkin.ScrollbarColor;
            _field.textComponent.color = _uiSkin.InputFieldTextColor;
            _field.textComponent.fontSize = _uiSkin.FontSize;

            // Colors are applied before the rows are built.
            Fill();
        }

        private readonly List<RuntimeAssetItem> _assetItems = new List<RuntimeAssetItem>();

        public void Clear()
        {
            _assetItems.Clear();
            
            // Destroy is deferred to the end of the frame, so childCount stays stable while this
            // loop walks the children by index.
            for (int i = 0; i < _content.childCount; i++)
            {
                Destroy(_content.GetChild(i).gameObject);
            }
        }

        public void Fill()
        {
            Clear();

            // Rows for both categories are created up front; switching category later only toggles
            // their visibility.
            LoadData(AssetType.Art);
            LoadData(AssetType.GameData);

            ShowGameDataAssets();
        }
        
        public void ShowArtAssets()
        {
            assetType = AssetType.Art;
            // The current search text is reapplied so switching category keeps the filter.
            Filter(_field.text);
        }

        public void ShowGameDataAssets()
        {
            assetType = AssetType.GameData;
            Filter(_field.text);
        }

        public void Filter(string text)
        {
            text = text.Trim();
            // Example: the input " Iron " becomes "iron", and a row named "IronOre" in the current
            // category is shown. Empty or whitespace-only text shows every row of the category.
            bool showAll = text.Length == 0;
            foreach (var asset in _assetItems)
            {
                // The match is a case-insensitive substring test, and rows of the other category
                // are always hidden.
                asset.gameObject.SetActive(asset.assetType == assetType && (showAll || asset.assetName.ToLower().Contains(text.ToLower())));
            }
        }

        private void LoadData(AssetType type)
        {
            var assetNames = GetAssetNames(type);

            foreach (var assetName in assetNames)
            {
                var go    = Instantiate(_elementPrefab, _content);
                var asset = go.GetComponent<RuntimeAssetItem>();
                // A prefab instance without RuntimeAssetItem stays under the content but is never
                // tracked or filtered.
                if (asset)
                {
                    // The asset is looked up again by name only to get its type; for game data,
                    // duplicate names resolve to the first match.
                    asset.Init(assetName, GetAsset(assetName, type).GetType(), type, _uiSkin, _group);
                    asset.OnAssetSelected.AddListener(AssetSelected);
                    _assetItems.Add(asset);
                }
            }
        }

        private void AssetSelected(RuntimeAssetItem assetItem)
        {
            var obj = GetAsset(assetItem.assetName, assetItem.assetType);

            // Previous pseudo scenes are removed so the hierarchy shows only the current
            // selection.
            _runtimeHierarchy.DeleteAllPseudoScenes();
            
            _runtimeDrawer.DrawAsset(obj);
                        
            if (obj is GameObject)
            {
                // GameObjects are shown in the hierarchy instead of the inspector, so the return
                // skips Inspect.
                _runtimeHierarchy.AddToPseudoScene(assetItem.assetName, (obj as GameObject).transform);
                return;
            }
            
            _runtimeInspector.Inspect(obj);
        }

        private IEnumerable<string> GetAssetNames(AssetType type)
        {
            // Game data names come from GameData's asset list, and art names come from the mod
            // loader's asset name map.
            return type == AssetType.GameData
                ? GameData.instance.assets.Select(asset => asset.name)
                : ModLoader.instance.assets.assetNames.AsEnumerable();
        }

        private UnityEngine.Object GetAsset(string name, AssetType type)
        {
            // The game data lookup is a linear scan that returns the first asset with a matching
            // name.
            return type == AssetType.GameData
                ? GameData.instance.assets.FirstOrDefault((ob) => ob.name == name)
                : ModLoader.instance.assets.GetObject<UnityEngine.Object>(name);
        }
    }
}
