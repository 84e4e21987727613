/*
 * Holds the runner's own list of AI players plus a scheduling strategy's state. Every frame each
 * player ticks, and once per day the strategy may pick one player to take a turn. The state is
 * created from the strategy in a new game or restored from a save, and rebuilt from scratch
 * whenever a player is removed.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Runs AI players and handles their scheduling.
    /// </summary>
    [SavegameSpecialSerialized]
    public class AiPlayerRunner
    {
        public static bool debugAI;

        public ReadOnlyList<AiPlayer> players => new ReadOnlyList<AiPlayer>(_players);
        public AiSchedulingStrategy schedulingStrategy { get; private set; }

        [SavegameSerialized] private List<AiPlayer> _players = new List<AiPlayer>();

        [SavegameSerialized] private AiSchedulingStrategyState _schedulingState;

        public void Initialize(ReadOnlyList<AiPlayer> players, AiSchedulingStrategy schedulingStrategy
                         , bool isLoadedFromSavegame)
        {
            // A copy is taken, so later changes to the caller's list do not reach the runner.
            _players = new List<AiPlayer>(players);
            this.schedulingStrategy = schedulingStrategy;
            // On load the saved scheduling state is kept.
            if (!isLoadedFromSavegame)
            {
                InitializeState();
            }
        }

        private void InitializeState()
        {
            _schedulingState = schedulingStrategy.CreateEmptyState();
            _schedulingState.Initialize(players, schedulingStrategy);
        }

        public void DailyTick()
        {
            // At most one player acts per day, and none when the strategy returns false.
            if (schedulingStrategy.TryGetActingPlayer(players, _schedulingState,
                                                      out AiPlayer player))
            {
                player.TakeTurn();
            }
        }

        public void Update()
        {
            foreach (AiPlayer player in _players)
            {
                player.Tick();
            }
        }

        public void Remove(AiPlayer player)
        {
            if (_players.Remove(player))
            {
                // Rebuilding resets scheduling progress for every remaining player; removing a
                // player not in the list changes nothing.
                InitializeState();
            }
        }
    }
}
