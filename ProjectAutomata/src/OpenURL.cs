/*
 * Opens the configured url through Application.OpenURL when OnOpenURL is invoked.
 */
using UnityEngine;
namespace ProjectAutomata
{
	public class OpenURL : MonoBehaviour
	{
		public void OnOpenURL()
		{
			Application.OpenURL(this.url);
		}

		public string url;
	}
}
