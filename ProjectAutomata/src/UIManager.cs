namespace ProjectAutomata
{
    /// <summary>
    /// Scene-wide switches for the game's UI.
    /// </summary>
    public class UIManager : ManagerBehaviour<UIManager>
    {
        /// <summary>
        /// While set, the UI takes no pointer input: every RoiGraphicRaycaster stops handling
        /// events. The camera sets it while a camera input handler holds the pointer.
        /// </summary>
        public bool disableInput
        {
            get => RoiGraphicRaycaster.disableInput;
            set => RoiGraphicRaycaster.disableInput = value;
        }
    }
}
