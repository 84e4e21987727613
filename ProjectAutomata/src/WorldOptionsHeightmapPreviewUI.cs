/*
 * MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class WorldOptionsHeightmapPreviewUI : MonoBehaviour
	{
	}
}
