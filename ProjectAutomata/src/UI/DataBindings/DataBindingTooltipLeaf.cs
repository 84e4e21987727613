/*
 * Opens a tooltip on pointer enter, filling parameterizedText from the
 * DataBindingTextParameterLeaf components on the same object. It closes the tooltip on pointer
 * exit or when the component is disabled. With updateEveryFrame set, it rewrites the open
 * tooltip's text every frame. Null parameters appear as "NULL", and values use plain ToString.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/Tooltip Leaf")]
    public class DataBindingTooltipLeaf : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public string parameterizedText;
        public Vector3 offset;
        public bool allCaps;
        public bool updateEveryFrame;

        /// <summary>
        /// Set while the pointer is over the object; Update refreshes text only then.
        /// </summary>
        private bool _isActive;
        private DataBindingTextParameterLeaf[] _parameterLeafs;

        public void OnPointerEnter(PointerEventData eventData) {
            Activate();
        }

        public void OnPointerExit(PointerEventData eventData) {
            Deactivate();
        }

        void Activate() {
            _isActive = true;
            SimpleTooltip.OpenTooltip(MakeString(), transform, offset, false);
        }

        void Deactivate() {
            SimpleTooltip.CloseTooltip();
            _isActive = false;
        }

        private string MakeString() {
            // The pooled map is returned right after formatting, so it never outlives this call.
            var parameterValueMap = DictionaryPool<string, string>.Get();
            foreach(var param in _parameterLeafs) {
                // Names are lower-cased, so two leaves differing only by case make Add throw.
                var strippedName = param.parameterName.ToLower();
                var value = param.cachedObject?.ToString() ?? "NULL";
                parameterValueMap.Add(strippedName, value);
            }

            var str = DataBindingHelper.ParameterizedFormat(parameterizedText, parameterValueMap);
            DictionaryPool<string, string>.Return(parameterValueMap);

            if(allCaps) str = str.ToUpper();

            return str;
        }

        void Awake() {
            _parameterLeafs = GetComponents<DataBindingTextParameterLeaf>();
        }

        void OnDisable() {
            // Disabling also closes the tooltip and clears the active flag.
            Deactivate();
        }

        void Update() {
            if(_isActive && updateEveryFrame) {
                SimpleTooltip.instance.SetText(MakeString());
            }
        }
    }
}
