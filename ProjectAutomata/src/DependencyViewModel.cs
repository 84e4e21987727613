namespace ProjectAutomata {
    #region Usings

    #endregion
    /// <summary>
    ///     This class encapsulates the data displayed by instances of DependencyView.cs
    /// </summary>
    public class DependencyViewModel {
        public string name { get; }

        public DependencyViewModel(string name) => this.name = name;

        /// <summary>
        /// Shows only the dependency's name taken from its description.
        /// </summary>
        public DependencyViewModel(ModInstance mod) : this(mod.description.name) {}
    }
}
