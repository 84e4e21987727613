using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /// <summary>
    /// Controller for the colour part of the transport visualisation: the world turns grey while
    /// the shown building and the buildings it trades with stay in colour on the overlay layer.
    /// </summary>
    public class TransportColorController : TransportVizElementController<GameObject> {
        private readonly PostProcessProfile _grayscaleProfile;
        private readonly Camera _overlayCamera;
        private readonly int _colorLayer;
        private readonly int _defaultLayer;

        public TransportColorController(float updateInterval, PostProcessProfile grayscaleProfile, Camera overlayCamera, int colorLayer, int defaultLayer) : base(updateInterval) {
            _grayscaleProfile = grayscaleProfile;
            _overlayCamera = overlayCamera;
            _colorLayer = colorLayer;
            _defaultLayer = defaultLayer;
        }

        public override void Show(System.Collections.Generic.List<ITransportVizConnection> templates, Building origin) {
            base.Show(templates, origin);

            if (origin)
                Utils.SetLayer(origin.gameObject, _colorLayer);

            if (_overlayCamera)
                _overlayCamera.gameObject.SetActive(true);

            ManagerBehaviour<CameraManager>.instance?.OverridePostprocessing(_grayscaleProfile);
        }

        /// <summary>
        /// Also restores the shown building, unless it was destroyed meanwhile.
        /// </summary>
        public override void Hide() {
            base.Hide();

            if (_origin)
                Utils.SetLayer(_origin.gameObject, _defaultLayer);
            _origin = null;

            if (_overlayCamera)
                _overlayCamera.gameObject.SetActive(false);

            ManagerBehaviour<CameraManager>.instance?.OverridePostprocessing(null);
        }

        protected override GameObject GetElement(ITransportVizConnection slot, bool incoming) {
            var building = GetBuildingGameObject(incoming ? slot.origin : slot.destination);
            if (building)
                Utils.SetLayer(building, _colorLayer);
            return building;
        }

        protected override void RecycleElement(GameObject element) {
            if (element)
                Utils.SetLayer(element, _defaultLayer);
        }
    }
}
