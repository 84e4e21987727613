/*
 * Met while the storage reports any free space, queried with a null product definition.
 */
namespace ProjectAutomata {
    public class BuildingRequirementStorageSpace : BuildingRequirement {
        private IProductStorage _storage;

        protected override void Awake() {
            base.Awake();
            _storage = GetComponent<IProductStorage>();
        }

        public override bool IsRequirementMet() {
            return _storage.FreeSpace(null, true, true, null) > 0;
        }
    }
}
