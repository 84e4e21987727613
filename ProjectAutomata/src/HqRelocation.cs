/*
 * Lets the local player move its headquarters. RelocateHq records the current HQ's tile, rotation
 * and visuals config, demolishes it and starts build mode with the HQ prefab, passing OnHqBuilt as
 * the callback. OnHqBuilt reapplies the stored visuals, makes the building the player's HQ and
 * clears _relocating. If build mode ends while _relocating is still set, Update rebuilds the HQ at
 * the recorded spot through RestoreHq. Because the flag and position are savegame fields, a load
 * during a relocation also restores the HQ.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class HqRelocation : ActorComponent
    {
        [SerializeField, GameDataObjectProperty(typeof(Building))]
        private Building _hqPrefab;

        [System.Obsolete("Use _visualsTypeConfig")]
        [SavegameSerialized, UsedImplicitly] private HeadquatersVisualsType _visualsType;
        [System.Obsolete("Use _visualsTypeConfig")]
        [SavegameSerialized, UsedImplicitly] private int _visualsTier;
        
        /// <summary>
        /// Not saved; set on world ready so Update cannot restore before the world exists.
        /// </summary>
        private bool _worldReady;
        [SavegameSerialized] private bool _relocating;
        [SavegameSerialized] private HeadquartersVisualsConfig _visualsTypeConfig;
        [SavegameSerialized] private int _hqX;
        [SavegameSerialized] private int _hqY;
        [SavegameSerialized] private int _hqRotation;

        public void RelocateHq()
        {
            _relocating = true;

            IPlayer localPlayer = (IPlayer)Player.activeActor;
            Headquarters existingHq = localPlayer.hq.GetComponent<Headquarters>();
            // Kept so whichever path builds the new HQ, it gets the same visuals as the old one.
            _visualsTypeConfig = existingHq.visualsType;

            // Stored as tile coordinates and a direction index so RestoreHq can recreate the
            // building at the same place and facing.
            Tile.GetCoordinates(Tile.GetIndex(existingHq.transform.position), out int x, out int y);
            _hqX = x;
            _hqY = y;
            _hqRotation = Tile.GetDirection(existingHq.transform.rotation);

            // Applies the stored visuals to the prefab itself before build mode receives it.
            ForceVisuals(_hqPrefab, _visualsTypeConfig);

            // The old HQ is demolished and hq cleared before build mode starts; assigning null
            // does not raise onHqBuilt in Player.
            localPlayer.hq.OnDemolish(localPlayer);
            localPlayer.hq = null;

            BuildBuildingMode.instance.PrepareAndStart(_hqPrefab, OnHqBuilt, null);
        }

        public void RestoreHq()
        {
            // Prevents a restore when no relocation is pending, including a second call after
            // OnHqBuilt already cleared the flag.
            if (!_relocating)
            {
                return;
            }
            
            Building building = Building.Create(
                _hqPrefab, 
                _hqX, 
                _hqY, 
                (Direction)_hqRotation, 
                owner: Player.activeActor
            );
            
            // Goes through OnHqBuilt so visuals, hq assignment and clearing _relocating happen the
            // same way as after a manual placement.
            OnHqBuilt(building);
        }

        private void OnHqBuilt(Building building)
        {
            ForceVisuals(building, _visualsTypeConfig);

            ((IPlayer)Player.activeActor).hq = building;
            _relocating = false;
        }

        private void ForceVisuals(Building building, HeadquartersVisualsConfig type)
        {
            building.GetComponent<Headquarters>().SetVisuals(type, force: true);
        }
        
        #region MonoBehaviour
        private void Update()
        {
            if (!_worldReady)
            {
                return;
            }
            
            if (!_relocating)
            {
                return;
            }

            // While build mode is still running the player may yet place the HQ; once it has ended
            // with _relocating still set, the HQ goes back to its recorded spot.
            if (BuildBuildingMode.instance.enabled)
            {
                return;
            }

            RestoreHq();
        }
        
        private void OnDestroy()
        {
        }
        #endregion
        
        #region ActorComponent
        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            _worldReady = true;
            
            // A new world has nothing to restore; a loaded save that was taken mid-relocation
            // restores the HQ at once.
            if (!isLoadedFromSavegame)
            {
                return;
            }
            
            if (!_relocating)
            {
                return;
            }

            RestoreHq();
        }
        #endregion
    }
}
