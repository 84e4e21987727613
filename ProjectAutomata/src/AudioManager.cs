/*
 * Plays interface and construction sounds, and every frame keeps the global listener volume in
 * step with the options. Placement, rotation and research sounds go straight to SoundManager at
 * the effects volume. Network sounds use two calls: PrePlayConnectivityNetworkClip records each
 * path tile's tier, connectivity and one-way direction, and PlayConnectivityNetworkClip compares
 * the tiles' later state against those records. From that comparison it picks a one-way toggle,
 * bridge, tunnel, or plain road or rail sound. The three snapshot lists are shared by both calls,
 * so a road play must follow a pre-play on the same path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class AudioManager : ManagerBehaviour<AudioManager>
	{
		// -----   2D/UI     -----
		public ThemedAudioEvent defaultBuildingPlacementEvent;

		public ThemedAudioEvent rotateBuildingEvent;

		public ThemedAudioEvent placeDirtRoadEvent;
		public ThemedAudioEvent placeRoadEvent;
		public ThemedAudioEvent changedOneWayRoadAEvent;
		public ThemedAudioEvent changedOneWayRoadBEvent;
		public ThemedAudioEvent placeRoadBridgeEvent;
		public ThemedAudioEvent placeRoadTunnelEvent;
		public ThemedAudioEvent placeRailEvent;
		public ThemedAudioEvent placeRailBridgeEvent;
		public ThemedAudioEvent placeRailTunnelEvent;

		public ThemedAudioEvent startResearchEvent;

		public List<ThemedAudioEvent> _techTreeTierUnlockEvents = null;

		[System.Obsolete]
		[HideInInspector]
		public AudioClip interfaceTapClip;
		// -----   /2D/UI     ----

		AudioSource _bus2D;

		/// <summary>
		/// Gets or adds an AudioSource on the main camera as the 2D output for PlayOneShot2D; a
		/// camera tagged MainCamera must exist when this wakes.
		/// </summary>
		void Awake()
		{
			_bus2D = Camera.main.GetOrAddComponent<AudioSource> ();
		}
		

		void Update()
		{
			ManageGlobalSoundVolume ();
		}


		/// <summary>
		/// AudioListener.volume scales all audio. It gets the master option when the window has
		/// focus or unfocused audio is ON, and zero otherwise. For example, master 0.8 while
		/// unfocused with the option off gives 0, and focused gives 0.8.
		/// </summary>
		private void ManageGlobalSoundVolume()
		{

			float targetMasterVolume = GameOptions.soundMasterVolume;

			int isFocusedFactor;
			if (!Application.isFocused && GameOptions.nonFocusedAudio != OnOffSetting.ON)
				isFocusedFactor = 0;
			else
				isFocusedFactor = 1;
			AudioListener.volume = targetMasterVolume * isFocusedFactor;
		}


		public void PlayOneShot2D(AudioClip clip)
		{
			if (clip == null)
				return;

			_bus2D.PlayOneShot(clip);
		}

		/// <summary>
		/// Falls back to the default placement event when the building's own event is null or
		/// destroyed.
		/// </summary>
		public void PlayBuildingPlacementClip(Building building)
		{
			AudioEvent placementEvent = building.placementAudioEvent.value;
			if (!placementEvent)
				placementEvent = defaultBuildingPlacementEvent;
			SoundManager.instance.PlayOneShot(placementEvent, volume:GameOptions.soundEffectsValue);
		}

		public void PlayBuildingRotateClip()
		{
			SoundManager.instance.PlayOneShot(rotateBuildingEvent, volume: GameOptions.soundEffectsValue);
		}

		public void PlayeTechTreeStartResearchClip()
		{
			SoundManager.instance.PlayOneShot(startResearchEvent, volume: GameOptions.soundEffectsValue);
		}

		public void PlayTechTreeUnlockClip(TechTreeUnlock unlock)
		{
			// Tier 0 plays the first list entry; a negative or too-large tier logs an error and
			// plays nothing.
			if (unlock.tier >= 0 && unlock.tier < _techTreeTierUnlockEvents.Count)
			{
				SoundManager.instance.PlayOneShot(_techTreeTierUnlockEvents[unlock.tier], volume: GameOptions.soundEffectsValue);
				return;
			}

			Debug.LogError("Could not find audio clip for " + unlock.unlockName);
		}

		/// <summary>
		/// Stores one entry per path tile, in path order, so the play call can compare by index.
		/// Tiers are recorded only when the layer has a TierModule. One-way directions, with -1 for
		/// a two-way tile, are recorded only when oneWay is set and the layer has the one-way
		/// module.
		/// </summary>
		public void PrePlayConnectivityNetworkClip(ConnectivityNetwork network, List<int> path, int tier, bool oneWay = false)
		{
			TierModule tierModule = network.realityLayer.GetModule<TierModule>();
			OneWayTraversabilityModule oneWayModule = network.realityLayer.GetModule<OneWayTraversabilityModule>();

			lastPathRoadTiers.Clear();
			lastPathRoadConnections.Clear();
			foreach (int tileIdx in path)
			{
				if (tierModule != null)
					lastPathRoadTiers.Add(tierModule.GetTier(tileIdx));
				lastPathRoadConnections.Add(network.realityLayer.GetConnectivity(tileIdx));
			}

			if (oneWay)
			{
				if (oneWayModule)
				{
					lastPathOneWayValue.Clear();

					foreach (int tileIdx in path)
					{
						lastPathOneWayValue.Add(oneWayModule.IsOneWayTile(tileIdx) ? oneWayModule.GetOneWayDirection(tileIdx) : -1);
					}
				}
			}
		}

		/// <summary>
		/// Chooses the sound from the network's current state and the snapshot taken by
		/// PrePlayConnectivityNetworkClip.
		/// </summary>
		public void PlayConnectivityNetworkClip(ConnectivityNetwork network, List<int> path, int tier, bool oneWay = false)
		{
			TunnelBridgeModule tunnelBridgeModule = network.realityLayer.GetComponent<TunnelBridgeModule>();
			int idx;
			bool bridge = false;
			bool tunnel = false;
			if (tunnelBridgeModule != null)
			{
				// Scans from the end of the path toward its start and stops at the first bridge or
				// tunnel entrance; the loop ends before index 0, so the first tile is not
				// examined.
				for (idx = path.Count - 1; idx > 0; idx--)
				{
					int tileIdx = path[idx];
					if (tunnelBridgeModule.HasBridgeEntrance(tileIdx))
					{
						bridge = true;
						break;
					}

					if (tunnelBridgeModule.HasTunnelEntrance(tileIdx))
					{
						tunnel = true;
						break;
					}
				}
			}

			switch (network.networkName)
			{
				case "Road":
					{
						// 0 means no direction change, 1 means the direction value rose and 2
						// means it fell, judged at the first one-way tile whose direction differs.
						// For example, stored 1 and now 3 gives diff 2, value 1 and event A.
						int resultingWayTypeValue = 0;
						bool changedTypes = false;
						OneWayTraversabilityModule oneWayModule = network.realityLayer.GetModule<OneWayTraversabilityModule>();
						if (oneWay && oneWayModule)
						{
							for (idx = 0; idx < path.Count; idx++)
							{
								// A tile that was two-way before (-1) counts as a type change, so
								// placement sounds are chosen over the one-way toggle sounds.
								if (lastPathOneWayValue[idx] == -1)
								{
									changedTypes = true;
									break;
								}

								if (oneWayModule.IsOneWayTile(path[idx]))
								{
									int diff = oneWayModule.GetOneWayDirection(path[idx]) - lastPathOneWayValue[idx];
									if (diff > 0)
									{
										resultingWayTypeValue = 1;
										break;
									}

									if (diff < 0)
									{
										resultingWayTypeValue = 2;
										break;
									}
								}
							}
							lastPathOneWayValue.Clear();
						}

						// A tile whose connectivity differs from the snapshot, or whose stored
						// tier differs from the requested tier, marks a placement rather than a
						// pure one-way toggle.
						for (int i = 0; i < path.Count; i++)
						{
							if (network.realityLayer.GetConnectivity(path[i]) != lastPathRoadConnections[i] ||
								lastPathRoadTiers[i] != tier)
							{
								changedTypes = true;
								break;
							}
						}

						// Cleared here so the next road play works only from a fresh pre-play
						// snapshot.
						lastPathRoadConnections.Clear();
						lastPathRoadTiers.Clear();

						// With no type change, only a direction change plays a sound; if neither
						// changed, nothing plays.
						if (!changedTypes)
						{
							if (resultingWayTypeValue == 1)
							{
								SoundManager.instance.PlayOneShot(changedOneWayRoadAEvent, volume:GameOptions.soundEffectsValue);
							} else if(resultingWayTypeValue == 2)
							{
								SoundManager.instance.PlayOneShot(changedOneWayRoadBEvent, volume: GameOptions.soundEffectsValue);
							}
						}
						else if (bridge)
						{
							SoundManager.instance.PlayOneShot(placeRoadBridgeEvent, volume: GameOptions.soundEffectsValue);
						}
						else if(tunnel)
						{
							SoundManager.instance.PlayOneShot(placeRoadTunnelEvent, volume: GameOptions.soundEffectsValue);
						}
						else
						{
							// Tier 0 plays placeRoadEvent and tier 1 plays placeDirtRoadEvent; any
							// other tier plays nothing.
							switch (tier)
							{
								case 0:
									SoundManager.instance.PlayOneShot(placeRoadEvent, volume: GameOptions.soundEffectsValue);
									break;
								case 1:
									SoundManager.instance.PlayOneShot(placeDirtRoadEvent, volume: GameOptions.soundEffectsValue);
									break;
							}
						}
						break;
					}

				case "Rail":
					if (bridge)
					{
						SoundManager.instance.PlayOneShot(placeRailBridgeEvent, volume: GameOptions.soundEffectsValue);
					}
					else if (tunnel)
					{
						SoundManager.instance.PlayOneShot(placeRailTunnelEvent, volume: GameOptions.soundEffectsValue);
					}
					else
					{
						SoundManager.instance.PlayOneShot(placeRailEvent, volume: GameOptions.soundEffectsValue);
					}
					break;

				default:
					Debug.LogError("No clip found for network " + network.networkName);
					break;
			}
		}

		/// <summary>
		/// Matches on a substring of the network object's name, whereas PlayConnectivityNetworkClip
		/// matches networkName exactly. A name with neither word, or any other wormhole type, plays
		/// nothing.
		/// </summary>
		public void PlayWormholeClip(WormholeType wormholeType, ConnectivityNetwork network)
		{
			switch (wormholeType)
			{
				case WormholeType.BRIDGE:
					if (network.name.Contains("Road"))
					{
						SoundManager.instance.PlayOneShot(placeRoadBridgeEvent, volume: GameOptions.soundEffectsValue);
					}
					else if (network.name.Contains("Rail"))
					{
						SoundManager.instance.PlayOneShot(placeRailBridgeEvent, volume: GameOptions.soundEffectsValue);
					}
					break;

				case WormholeType.TUNNEL:
					if (network.name.Contains("Road"))
					{
						SoundManager.instance.PlayOneShot(placeRoadTunnelEvent, volume: GameOptions.soundEffectsValue);
					}
					else if (network.name.Contains("Rail"))
					{
						SoundManager.instance.PlayOneShot(placeRailTunnelEvent, volume: GameOptions.soundEffectsValue);
					}
					break;
			}
		}

		/// <summary>
		/// Snapshot lists filled by PrePlayConnectivityNetworkClip and read by index in the Road
		/// branch of PlayConnectivityNetworkClip.
		/// </summary>
		private List<int> lastPathOneWayValue = new List<int>();
		private List<byte> lastPathRoadTiers = new List<byte>();
		private List<byte> lastPathRoadConnections = new List<byte>();
	}
}
