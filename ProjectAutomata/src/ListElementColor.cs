/*
 * Gives a list row one of two alternating colors based on its position among its siblings. Awake
 * picks the color, and so does any later change of sibling index that Update checks for each
 * frame. The color goes to the VisualController as its normal color, which is then refreshed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class ListElementColor : MonoBehaviour
    {
        [SerializeField]
        private VisualController controller;
        [SerializeField]
        private Color oddListElementColor;
        [SerializeField]
        private Color evenListElementColor;

        private int siblingIndex;

        private void Awake()
        {
            siblingIndex = UpdateIndex();
        }

        private int UpdateIndex()
        {
            int result = transform.GetSiblingIndex();
            // Index 0, the first row, gets oddListElementColor and index 1 gets the even color, so
            // the field names count rows from one.
            controller.NormalColor = result % 2 == 0 ? oddListElementColor : evenListElementColor;
            controller.UpdateColors();
            controller.ResetColor();
            return result;
        }

        private void Update()
        {
            if (transform.GetSiblingIndex() != siblingIndex)
                siblingIndex = UpdateIndex();
        }
    }
}
