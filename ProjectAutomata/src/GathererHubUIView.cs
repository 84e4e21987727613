namespace ProjectAutomata {
    /// <summary>
    /// An UI view for <see cref="GathererHub"/> components (for use in Views property!)
    /// </summary>
    public class GathererHubUIView : RecipeUserUIView {

        public GathererHub hub => recipeUser as GathererHub;

        /// <summary>
        /// False when there is no module owner as well as when it has no modules.
        /// </summary>
        public bool hasHarvesters => moduleOwner?.moduleCount > 0;
    }
}
