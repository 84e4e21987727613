/*
 * One row in the asset browser. Init stores the asset's name, type and category, and styles the
 * row from the skin. Its label combines the name with the short type name. OnSelected receives a
 * selection flag, raises OnAssetSelected only when the row becomes selected, and switches the text
 * color between the selected and normal colors.
 */
using System;

using RuntimeInspectorNamespace;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RuntimeAssetItem : MonoBehaviour
    {
        /// <summary>
        /// A concrete serializable subclass of the generic UnityEvent lets listeners be assigned in
        /// the inspector.
        /// </summary>
        [Serializable]
        public class RuntimeAssetSelectedEvent : UnityEvent<RuntimeAssetItem> { }

        public RuntimeAssetSelectedEvent OnAssetSelected;

        [SerializeField] private Text         _text                 = null;
        [SerializeField] private Image        _selectedBackground   = null;
        [SerializeField] private Image        _background           = null;
        [SerializeField] private Toggle       _toggle                = null;

        private   UISkin         _skin;

        public string             assetName    { get; private set; }
        public Type               type         { get; private set; }
        public RuntimeAssets.AssetType assetType    { get; private set; }

        public void Init(string name, Type type, RuntimeAssets.AssetType assetType, UISkin skin, ToggleGroup group)
        {
            _skin     = skin;
            assetName = name;
            this.type = type;
            this.assetType = assetType;
            
            // Example: type "ProjectAutomata.ProductDefinition" splits into pieces whose last one
            // is "ProductDefinition", so an asset named Bread is labeled "Bread", a line break,
            // then "(ProductDefinition)".
            var typePieces = type.ToString().Split('.');
            _text.text           = $"{assetName}\n({typePieces[typePieces.Length-1]})";
            _text.color          = _skin.TextColor;
            _text.font           = _skin.Font;
            _text.fontSize       = _skin.FontSize;

            _selectedBackground.color = _skin.SelectedItemBackgroundColor;
            _background.color         = _skin.BackgroundColor;
            // Putting every row in the same ToggleGroup makes selection mutually exclusive.
            _toggle.group          = group;
        }

        public void OnSelected(bool selected)
        {
            // Deselection does not raise the event; only the text color changes.
            if (selected)
            {
                OnAssetSelected.Invoke(this);
            }
            _text.color = selected ? _skin.SelectedItemTextColor : _skin.TextColor;
        }
    }
}
