/*
 * Mirrors the world name in a TMP input field, which is filled when the world becomes ready and
 * written back when editing ends.
 */
using UnityEngine;
using TMPro;

namespace ProjectAutomata
{
	public class WorldNameInput : MonoBehaviour, IWorldReadyListener
	{
		public void OnEndEditString( string str )
		{
			ManagerBehaviour<World>.instance.worldName = str;
		}

		public void OnWorldBecameReady( bool isLoadedFromSavegame )
		{
			GetComponent<TMP_InputField>().text = ManagerBehaviour<World>.instance.worldName;
		}
	}
}
