/*
 * Asset that spawns one TextMeshPro label per grid line under the graph's rect and keeps track of
 * them, so Clear can destroy them before the next redraw. Labels show either the line index or its
 * data value, anchored at the line's start or end. Subclasses can override either formatter.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Graph/GenericLabeler")]
    public class UIGraphLabeler : ScriptableObject
    {
        public enum LabelAnchor { Start, End }
        public enum LabelType { IndexLabel, ValueLabel }

        public LabelType labelType;
        public LabelAnchor labelAnchor;
        public TextMeshProUGUI _label;

        protected List<RectTransform> _labels = new List<RectTransform>();

        public virtual void CreateLabel(int index, float value, Vector2 lineStart, Vector2 lineEnd, RectTransform parent)
        {
            var go = Instantiate( _label.gameObject ).GetComponent<TextMeshProUGUI>();
            go.text = labelType == LabelType.IndexLabel ? FormatIndex(index) : FormatValue( value );
            go.rectTransform.SetParent( parent );
            // Set after parenting so the point is in the graph's local space, matching
            // TransformPoint output.
            go.rectTransform.localPosition = labelAnchor == LabelAnchor.Start ? lineStart : lineEnd;

            _labels.Add( go.rectTransform );
        }

        public virtual string FormatIndex(int index)
        {
            return index.ToString();
        }

        public virtual string FormatValue(float value)
        {
            // Rounds up, so 12.1 shows as 13 and -2.7 as -2.
            return Mathf.CeilToInt( value ).ToString();
        }

        public void Clear()
        {
            foreach(var go in _labels) {
                if (go && go.gameObject) {
                    Destroy(go.gameObject);
                }
            }

            _labels.Clear();
        }
    }
}
