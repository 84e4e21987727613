namespace ProjectAutomata
{
    /// <summary>
    /// Which of a building connection's extra paths is meant: the one vehicles drive to leave the
    /// building, or the one they drive to park in it.
    /// </summary>
    public enum AdditionalPathType
    {
        LEAVING,
        PARKING
    }
}
