/*
 * An asset that holds a list of music clips.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/Music Playlist")]
	public class MusicPlaylist : ScriptableObject
	{
		public AudioClip[] musicClips;
	}
}
