/*
 * Registers itself statically in Awake for DemoManager to show popupObject; OpenMainMenu forwards
 * to DemoManager.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class DemoPopup : MonoBehaviour
	{
		public static DemoPopup instance;

		public GameObject popupObject;

		public void Awake()
		{
			instance = this;
		}

		public void OpenMainMenu()
		{
			ManagerBehaviour<DemoManager>.instance.OpenMainMenu();
		}
	}
}
