/*
 * Binds an AI player to a brain asset and its saved brain state. Initialize must run before the
 * other methods: on a fresh game it creates an empty state from the brain, while after loading it
 * keeps the deserialized state and only initializes it. TakeTurn and Tick forward to the brain.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AiPlayerBrainInstance
	{
		[SavegameSerialized]
		private AiPlayerBrainState _state;
		public AiPlayerBrainState state { get { return _state; } }

		private AiPlayer _player;
		public AiPlayerBrain _brainImpl;

		public virtual void Initialize(AiPlayer player, AiPlayerBrain brainImpl, bool isLoadedFromSavegame = false)
		{
			_player = player;
			_brainImpl = brainImpl;

			if (!isLoadedFromSavegame)
			{
				_state = _brainImpl.CreateEmptyState();
			}
			_state.Initialize(_player, _brainImpl, isLoadedFromSavegame);
		}

		public virtual void Dispose()
		{
			_state.Dispose();
		}

		public void TakeTurn()
		{
			_brainImpl.TakeTurn(_player);
		}

		public AiPlayerTurnResult Tick()
		{
			return _brainImpl.Tick(_player);
		}
	}
}
