namespace ProjectAutomata
{
    /// <summary>
    /// Controller for the product icons of the transport visualisation: one icon per connection,
    /// over the building at its other end, marked incoming or outgoing.
    /// </summary>
    public class TransportIconController : TransportVizElementController<TransportIcon> {
        private readonly TransportIcon _iconPrefab;

        public TransportIconController(TransportIcon iconPrefab, float updateInterval) : base(updateInterval) {
            _iconPrefab = iconPrefab;
        }

        /// <summary>
        /// Icons of connections that are not active are switched off until they are again.
        /// </summary>
        public override void Update() {
            if (NeedsUpdate()) {
                for (var i = 0; i < _slots.Count && i < _elements.Count; i++) {
                    if (_elements[i])
                        _elements[i].Enabled = _slots[i].isActive;
                }
            }

            base.Update();
        }

        /// <summary>
        /// Null when the other end has no building to show the icon on.
        /// </summary>
        protected override TransportIcon GetElement(ITransportVizConnection slot, bool incoming) {
            var target = GetBuildingGameObject(incoming ? slot.origin : slot.destination);
            var iconManager = ManagerBehaviour<ObjectIconManager>.instance;
            if (target == null || iconManager == null)
                return null;

            var icon = iconManager.CreateAndRegisterIcon(_iconPrefab, target);
            icon.SetSlotInfo(slot.productDefinition ? slot.productDefinition.svgIcon : null, incoming, true);
            icon.Enabled = slot.isActive;
            return icon;
        }

        protected override void RecycleElement(TransportIcon element) {
            if (element && ManagerBehaviour<ObjectIconManager>.instance)
                ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(element, _iconPrefab);
        }
    }
}
