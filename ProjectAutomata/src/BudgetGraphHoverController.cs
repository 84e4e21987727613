/*
 * Follows the pointer over a graph area each frame, moving a handle and a vertical guide to it and
 * asking every assigned graph which line lies under it. When the hovered line id or its closest
 * point changes, it raises OnLineHovered with both, so listeners such as a tooltip react only to
 * changes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SVGImporter;

namespace ProjectAutomata
{
	public class BudgetGraphHoverController : MonoBehaviour {
		public UIGraph[] graphs;
		public RectTransform _verticalLine;
		public RectTransform _handle;
		public SVGImage _colorCircle;
		public OnLineHoveredEvent OnLineHovered;
		private RectTransform _rectTransfrom;
		private string _hoveredLine = "";
		private Vector2 closestPoint = Vector2.zero;

		[System.Serializable]
		public class OnLineHoveredEvent : UnityEvent<string, Vector2> {
		}

		private void Awake() {
			_rectTransfrom = GetComponent<RectTransform>();
		}

		private void Update() {
			Vector2 cursorPosition;
			Vector2 linePos = Vector2.zero;
			Vector3 cursorPosInWorld = Vector3.zero;

			// A null camera is what RectTransformUtility expects for a screen-space overlay
			// canvas.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransfrom,
				InputManager.pointerPosition, null, out cursorPosition);

			RectTransformUtility.ScreenPointToWorldPointInRectangle(_rectTransfrom,
				InputManager.pointerPosition, null, out cursorPosInWorld);

			// Keeps running while a line is still marked hovered, even after the pointer leaves
			// the rect, so the change can be reported once the graphs stop returning a line.
			if (_rectTransfrom.rect.Contains(cursorPosition) || !string.IsNullOrEmpty(_hoveredLine)) {
				_handle.localPosition = cursorPosition;
				_verticalLine.localPosition = new Vector2(cursorPosition.x, _verticalLine.localPosition.y);

				string lineId = "";
				Color color;

				// When several graphs report a line, the last one in the array decides the id,
				// color and point.
				foreach (UIGraph graph in graphs) {
					Vector2 point;
					string line = graph.HoverLine(cursorPosition, out point, out color);

					if (!string.IsNullOrEmpty(line)) {
						lineId = line;
						_colorCircle.color = color;
						linePos = point;
					}
				}

				// Invoking only on change keeps listeners from being called every frame for the
				// same hover.
				if (_hoveredLine != lineId || closestPoint != linePos) {
					_hoveredLine = lineId;
					closestPoint = linePos;
					OnLineHovered.Invoke(_hoveredLine, closestPoint);
				}
			}
		}
	}
}
