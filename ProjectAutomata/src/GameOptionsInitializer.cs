/*
 * Applies the saved game options once, when this component's Start runs.
 */
using UnityEngine;

namespace ProjectAutomata;

public class GameOptionsInitializer : MonoBehaviour
{
	private void Start()
	{
		GameOptions.Apply();
	}
}
