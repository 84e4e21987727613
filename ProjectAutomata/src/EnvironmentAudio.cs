/*
 * Drives ambient sounds whose volume follows camera zoom and distance to the nearest all-water map
 * edge. Awake creates one AudioSource for each clip of every EnvironmentSoundDefinition asset.
 * OnWorldBecameReady keeps only the map edges made entirely of water. Update then sets every
 * source's volume each frame from the definition's curves and the ambiance option, holding all of
 * them at zero until that ready call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public class EnvironmentAudio : MonoBehaviour, IWorldReadyListener
	{
		public AudioSource sourcePrefab;
		public float flybyMaxHeight = 100f;
		public Dictionary<EnvironmentSoundDefinition, List<AudioSource>> environmentSounds = new Dictionary<EnvironmentSoundDefinition, List<AudioSource>>();

		private List<Direction> shores = new List<Direction> { Direction.East, Direction.South, Direction.West, Direction.North };
		private bool ready = false;


		private void Awake()
		{
			List<EnvironmentSoundDefinition> envSoundAssets = GameData.instance.GetAssets<EnvironmentSoundDefinition>();

			foreach(EnvironmentSoundDefinition sound in envSoundAssets)
			{
				List<AudioSource> sources = new List<AudioSource>();
				foreach(AudioClip clip in sound.clips)
				{
					// Each copy shares the prefab's parent and carries over the prefab's settings;
					// only the clip is replaced.
					AudioSource newSource = Instantiate(sourcePrefab, sourcePrefab.transform.parent);
					newSource.clip = clip;
					sources.Add(newSource);

				}
				environmentSounds.Add(sound, sources);
			}

		}

		private void Update()
		{
			CameraMode mode = CameraManager.instance.activeMode;
			float zoom = GetZoom(mode);
			int index = Tile.GetIndex(Tile.GetCoordinates(GetTarget(mode)));
			// Stays float.MaxValue when no edge is all water, and coastFunction is then evaluated
			// at that value.
			float distanceToClosestBorder = float.MaxValue;
			foreach(Direction dir in shores)
			{
				distanceToClosestBorder = Mathf.Min(Tile.DistanceToBorder(index, dir), distanceToClosestBorder);
			}
			foreach(KeyValuePair<EnvironmentSoundDefinition, List<AudioSource>> kvp in environmentSounds)
			{
				EnvironmentSoundDefinition def = kvp.Key;
				// For example, maxVolume 0.5, zoom curve 0.8 and coast curve 1 give 0.4, which is
				// then scaled by the ambiance option.
				float volume = def.maxVolume * def.zoomFunction.Evaluate(zoom) * def.coastFunction.Evaluate(distanceToClosestBorder);
				if (!ready) volume = 0;
				foreach (AudioSource source in kvp.Value)
				{
					source.volume = volume * GameOptions.soundAmbianceVolume;
				}
			}
		}

		private float GetZoom(CameraMode mode)
		{
			switch (mode.type)
			{
				case CameraModeType.LOCKED:
				case CameraModeType.TOPDOWN:
					// Locked and top-down modes both cast to LockedCameraMode. Flyby height is
					// normalised to 0..1 against flybyMaxHeight; for example, height 50 with a
					// maximum of 100 gives 0.5.
					return (mode as LockedCameraMode).normalizedZoom;
				case CameraModeType.FLYBY:
					return Mathf.Clamp01((mode as FlybyCameraMode).transform.position.y / flybyMaxHeight);
				default:
					return 0f;
			}
		}

		private Vector3 GetTarget(CameraMode mode)
		{
			switch (mode.type)
			{
				case CameraModeType.LOCKED:
				case CameraModeType.TOPDOWN:
					return (mode as LockedCameraMode).targetPosition;
				case CameraModeType.FLYBY:
					return (mode as FlybyCameraMode).transform.position;
				default:
					return Vector3.zero;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Removes a direction as soon as one tile on that edge is not water; i-- keeps the
			// loop on the element that moved into the freed slot.
			for (int i = 0; i < shores.Count; i++)
			{
				for (int j = 0; j < World.Size; j++)
				{
					if (!World.Water.IsWater(GetBorderTile(j, shores[i])))
					{
						shores.RemoveAt(i--);
						break;
					}
				}
			}

			ready = true;
		}

		/// <summary>
		/// index runs along the edge. South and North fix the second coordinate at 0 and World.Size
		/// - 1, and West and East fix the first; any other direction yields -1.
		/// </summary>
		private int GetBorderTile(int index, Direction dir)
		{
			switch (dir)
			{
				case Direction.South:
					return Tile.GetIndex(index, 0);
				case Direction.East:
					return Tile.GetIndex(World.Size - 1, index);
				case Direction.North:
					return Tile.GetIndex(index, World.Size - 1);
				case Direction.West:
					return Tile.GetIndex(0, index);
				default:
					return -1;
			}
		}
	}
}
