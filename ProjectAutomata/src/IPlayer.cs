using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Marked as a savegame entity object, so the members of a player are part of what gets saved.
    /// </summary>
    [SavegameEntityObject]
    public interface IPlayer : IActor, IDemolishAuthorization
    {
        /// <summary>
        /// The headquarters of this player.
        /// </summary>		
        Building hq { get; set; }

        /// <summary>
        /// Whether a headquarters has been built for this playr.
        /// </summary>
        bool hqBuilt { get; }

        /// <summary>
        /// Contains extra state for relocating the HQ.
        /// </summary>
        HqRelocation hqRelocation { get; }
        
        /// <summary>
        /// Triggered when the HQ is built.
        /// </summary>
        event System.Action<Headquarters> onHqBuilt;
    }
}
