namespace ProjectAutomata {
    /// <summary>
    /// The four cardinal directions with the values of their Direction counterparts, so a value
    /// indexes Tile.dir4 and Tile.dir4I.
    /// </summary>
    public enum OrthogonalDirection : byte {
        SOUTH = 0,
        EAST = 1,
        NORTH = 2,
        WEST = 3
    }
}
