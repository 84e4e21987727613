/*
 * Plays the assigned movie texture on a loop from Start and stops it on destroy.
 */
using UnityEngine;

namespace ProjectAutomata
{
public class MainMenuVideoPlayController : MonoBehaviour 
{
	public MovieTexture movieTexture;

	public void Start () 
	{
		movieTexture.loop = true;
        movieTexture.Play ();
	}

	public void OnDestroy()
	{
		movieTexture.Stop ();
	}
	
}
}
