namespace ProjectAutomata
{
    /// <summary>
    /// An actor's last-month trend, from worst to best; PlayerInfoViewModel indexes its labels and
    /// colours with it.
    /// </summary>
    public enum ActorCashflow
    {
        BLEEDING,
        LOSING,
        GAINING,
        PROSPERING
    }
}
