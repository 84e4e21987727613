namespace ProjectAutomata
{
    /// <summary>
    /// What an AI player's brain did on one tick: nothing to do, still working, or turn finished.
    /// </summary>
    public enum AiPlayerTurnResult
    {
        IDLE,
        THINKING,
        DONE
    }
}
