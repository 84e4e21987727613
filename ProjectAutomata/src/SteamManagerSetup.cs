using UnityEngine;

namespace ProjectAutomata
{
	public class SteamManagerSetup:MonoBehaviour
	{
		// Start is called before the first frame update
		void Start()
		{
		}
	}
}
