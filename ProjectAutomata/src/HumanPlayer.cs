/*
 * Sets up the human player object. Create finds the HumanPlayer already in the scene, gives it an
 * actor id, records that id as its savegame constructor argument and registers it with
 * ActorManager. On world ready, a new game with no active actor calls Create. The player then
 * takes the name and colour chosen in GameOptions.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class HumanPlayer : Player
    {
        [SavegameEntityConstructor]
        public static HumanPlayer Create(int id = -1)
        {
            // Any negative id, including the default -1, requests a new unique id from
            // ActorManager.
            id = id >= 0 ? id : ManagerBehaviour<ActorManager>.instance.GetUniqueActorId();
            humanPlayer = FindObjectOfType<HumanPlayer>();
            humanPlayer.id = id;
            humanPlayer._constructorParameters = new object[] { id };
            ManagerBehaviour<ActorManager>.instance.RegisterActor(activeActor);
            
            return humanPlayer;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            
            // Create runs only for a new game; in a loaded game activeActor is used as it is.
            if (!isLoadedFromSavegame && activeActor == null)
            {
                Create();
            }

            activeActor.actorName = GameOptions.playerName;

            PlayerColors colors = 
                GameData.instance.GetAssetsRO(typeof(PlayerColors)).Cast<PlayerColors>()
                    .FirstOrDefault();
            
            if (colors != null)
            {
                activeActor.color = colors.colors[GameOptions.playerColorIndex];
            }
        }
    }
}
