/*
 * A menu entry with a fixed image and description that starts the state connection placement mode
 * and is active while that mode is enabled; its name and cost stay empty.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class StateConnectionConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
    {
        public StateConnectionConstructionBarMenuEntryViewModel(Sprite image, string description)
        {
            this.image = image;
            this.description = description;
        }

        public override Sprite image { get; }
        public override string description { get; }
        public override bool isActive => PlaceStateConnectionBuildMode.instance.enabled;
        public override void Invoke() { PlaceStateConnectionBuildMode.instance.StartMode(); }
    }
}
