namespace ProjectAutomata {
    /// <summary>
    /// What the game scene builds its world from; WorldStartupParameters stages one between the
    /// menu and the game scene, and WorldInitializer dispatches on its concrete type.
    /// </summary>
    public interface IWorldSource {
    }
}
