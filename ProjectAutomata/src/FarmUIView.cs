namespace ProjectAutomata {
    /// <summary>
    /// An UI view for <see cref="Farm"/> components (for use in Views property!)
    /// </summary>
    public class FarmUIView : RecipeUserUIView {

        public Farm farm => recipeUser as Farm;

        /// <summary>
        /// False when there is no module owner as well as when it has no modules.
        /// </summary>
        public bool hasFarms => moduleOwner?.moduleCount > 0;
    }
}
