/*
 * Component with no members; adding it only tags a GameObject.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class AllowZoomIfPointerOver : MonoBehaviour
	{
	}
}
