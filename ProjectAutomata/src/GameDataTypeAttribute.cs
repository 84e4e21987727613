/*
 * Inspector property attribute with no data, used only as a marker.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class GameDataTypeAttribute : PropertyAttribute
    {
    }
}
