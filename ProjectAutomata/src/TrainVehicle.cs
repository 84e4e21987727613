using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    /// <summary>
    /// Saves a train with a dynamic amount of wagons depending on the load, and serializes which specific wagons get used.
    /// </summary>
    public class TrainVehicle : Vehicle {
        Stack<TrainWagon> unusedWagons = new Stack<TrainWagon>();

        [Header("Debug")]
        /// <summary> all wagons belonging to this train </summary>
        [SerializeField] List<TrainWagon> _wagons;
        /// <summary> The place where the wagon visuals get attached to the train, This affects the visualization of the curve and wagon positions </summary>
        public Transform anchor;
        /// <summary> Which model gets used for the wagons attached to this train, If you want to have different models, use a prototype / factory </summary>
        public TrainWagon wagonPrefab;
        /// <summary> current wagon count, serialized. When loading a save file, this count is used to instantiate the wagons </summary>
        [SerializeField, SavegameSerialized] int wagonCount;

        public ReadOnlyList<TrainWagon> wagons => new ReadOnlyList<TrainWagon>(_wagons);
        /// <summary> the distance from the train center to the rear docking of the wagons </summary>
        [SerializeField] float _anchorToCenterDistance;
        public float anchorToCenterDistance => _anchorToCenterDistance;
        public float wagonsPerProduct = 1;

        public void AddWagon() {
            // Reuses an inactive wagon before creating a new one.
            TrainWagon wagon = unusedWagons.Count > 0 ? unusedWagons.Pop() : TrainWagon.Create(wagonPrefab);
            wagon.transform.parent = transform;
            wagon.transform.localPosition = Vector3.zero;
            wagon.transform.localRotation = Quaternion.identity;
            wagon.gameObject.SetActive(true);
            _wagons.Add(wagon);
        }

        public void RemoveWagon(TrainWagon wagon) {
            _wagons.Remove(wagon);
            unusedWagons.Push(wagon);
            wagon.gameObject.SetActive(false);
        }

        public void SetWagonCount(int count) {
            if (_wagons.Count == count) {
                return;
            }
            else if (_wagons.Count > count) {
                while (_wagons.Count != count) {
                    // Removes wagons from the front until the count matches.
                    RemoveWagon(wagons.First());
                }
            } else if (_wagons.Count < count) {
                while (_wagons.Count != count) {
                    AddWagon();
                }
            }

            // Stored so a savegame load can rebuild the same number of wagons.
            wagonCount = count;
        }

        public override void Awake() {
            base.Awake();
            _wagons = new List<TrainWagon>();
            networkName = "Rail";
            // Measured in the horizontal plane only; height is ignored.
            _anchorToCenterDistance = Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(anchor.position.x, anchor.position.z));

            productStorage.onPut += OnStorageChanged;
            productStorage.onPull += OnStorageChanged;
        }

        void OnStorageChanged(ProductDefinition definition, int amount, IActor deliverer) {
            // Uses only the product just put or pulled. For example, 7 units × 0.5 wagons per
            // product gives 3.5, which floors to 3 wagons.
            SetWagonCount(Mathf.FloorToInt(productStorage.Count(definition) * wagonsPerProduct));
        }

        public override void OnSavegameDeserialize() {
            base.OnSavegameDeserialize();
            // Rebuilds the wagons from the saved count.
            SetWagonCount(wagonCount);
        }
    }
}
