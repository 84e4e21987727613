/*
 * Walks a building's animals between random points inside a box on the field, hopping as they go.
 * The points are baked once per building prefab in local space and shared by every instance
 * through a static dictionary. Each animal's struct holds its current leg as from and to point
 * indices, a normalized time that falls from 1 to 0 across the leg, its speed and a hop phase.
 * Update skips the work while the field renderer is not visible. It also reads the locked camera's
 * zoom to switch to a cheaper position-only animation or to stop animating.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class FarmFieldAnimalController : BuildingBehaviour
    {
        /// <summary>
        /// Point indices are stored as bytes, so this count has to stay at or below 256.
        /// </summary>
        public const int MAX_RANDOM_POINTS = 64;

        #region Static Implementation
        /// <summary>
        /// Keyed by prefab: the first instance of a prefab bakes the points and later instances
        /// reuse that array.
        /// </summary>
        private static Dictionary<Building, Vector3[]> bakedRandomPoints = new Dictionary<Building, Vector3[]>();
        #endregion

        public Renderer fieldRenderer;

        [Header("Animals")]
        public GameObject[] animals;

        [Header("Movement")]
        public float minSpeed = 0.2f;
        public float maxSpeed = 0.5f;
        public float hopSizes = 8f;
        public float hopHeight = 0.05f;
        /// <summary>
        /// Normalized zoom above this uses the simple animation; above the next threshold,
        /// animation stops.
        /// </summary>
        public float simpleAnimationZoomThreshold = 0.5f;
        public float disableAnimationZoomThreshold = 0.6f;
        
        private AnimalData[] _animalData;

        /// <summary>
        /// Per-animal state; because it is a struct, methods copy an entry out, change it and write
        /// it back.
        /// </summary>
        private struct AnimalData
        {
            public float speed;
            public float time;
            public float distanceToTarget;
            public byte from;
            public byte to;
            public float timeOffset;
        }

        [Header("Movement area")]
        public Vector3 center;
        public Vector3 extents;
        private Vector3[] _availablePoints;

        private bool _lastActiveState = true;

        #region Monobehaviours
        public void Start()
        {
            // Order matters: the points are cached before the starting targets, which index into
            // them.
            _animalData = new AnimalData[animals.Length];

            CacheAvailablePoints();

            InitializeStartingPoints();

            UpdateAllAnimals(false);
        }

        private void InitializeStartingPoints()
        {
            for (byte i = 0; i < animals.Length; i++)
            {
                // With 4 animals the hop phases are 0, π/4, π/2 and 3π/4. The instance ID staggers
                // the targets between fields. Time starts at 0, so the first UpdateTime starts a
                // leg from this point.
                _animalData[i] = new AnimalData()
                {
                    timeOffset      = (float)i / (float)animals.Length * Mathf.PI,
                    speed           = Random.Range(minSpeed, maxSpeed),
                    to              = (byte)((i + Mathf.Abs(GetInstanceID())) % _availablePoints.Length)
                };
            }
        }

        private void CacheAvailablePoints()
        {
            if(!bakedRandomPoints.TryGetValue(building.prefab, out _availablePoints))
            {
                _availablePoints = BakeRandomPoints();
                bakedRandomPoints.Add(building.prefab, _availablePoints);
            }
        }

        private Vector3[] BakeRandomPoints()
        {
            Vector3[] points = new Vector3[MAX_RANDOM_POINTS];

            for (int i = 0; i < points.Length; i++)
            {
                Vector3 point = GetRandomPointInCube();

                // Points are sampled in world space and stored in local space, so every instance
                // of the prefab can use them as local positions.
                points[i] = transform.InverseTransformPoint(point);
            }

            return points;
        }

        public void Update()
        {
            // When fieldRenderer is unassigned, the nullable comparison is false and animation
            // still runs.
            if (fieldRenderer?.isVisible == false) return;

            bool simple = false;
            bool disableAnimations = false;

            var lockedCameraMode = ManagerBehaviour<CameraManager>.instance.activeMode as LockedCameraMode;
            // Outside the locked camera mode the full animation runs.
            if (lockedCameraMode)
            {
                simple = lockedCameraMode.normalizedZoom > simpleAnimationZoomThreshold;
                disableAnimations = lockedCameraMode.normalizedZoom > disableAnimationZoomThreshold;
            }

            
            bool enableAnimals = true;
            if (_lastActiveState != enableAnimals)
            {
                for (int i = 0; i < animals.Length; i++)
                {
                    animals[i].SetActive(enableAnimals);
                }

                _lastActiveState = enableAnimals;
                UpdateAllAnimals(simple);
            }
            else if (enableAnimals && Time.timeScale > 0 && !disableAnimations)
            {
                UpdateAllAnimals(simple);
            }
        }

        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        private void UpdateAllAnimals(bool simpleAnimation)
        {
            for(int i = 0; i < animals.Length; i++)
            {
                UpdateAnimal(i, simpleAnimation);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateAnimal(int index, bool simple)
        {
            UpdateTime(index);

            if (simple)
            {
                SimpleAnimation(index);
            }
            else
            {
                AdvancedAnimation(index);
            }

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateTime(int index)
        {
            var animalData = _animalData[index];

            // Time runs from 1 to 0 across one leg. At 0 the next target is picked, which is
            // always a different point.
            if (animalData.time <= 0)
            {
                animalData.from = animalData.to;
                // Example: with 64 points and to = 63, an added 5 gives 68 % 64 = 4.
                animalData.to = (byte)((animalData.to + Random.Range(1, _availablePoints.Length)) % _availablePoints.Length);

                animalData.distanceToTarget = Vector3.Distance(_availablePoints[animalData.from], _availablePoints[animalData.to]);

                animalData.time = 1;
            }
            else
            {
                // Progress is speed / distance per second, so a leg takes distance / speed
                // seconds: 2 units at speed 0.5 take 4 seconds.
                animalData.time = Mathf.Max(animalData.time - Time.deltaTime / animalData.distanceToTarget * animalData.speed, 0);
            }

            _animalData[index] = animalData;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SimpleAnimation(int index)
        {
            var animalData = _animalData[index];

            Vector3 from = _availablePoints[animalData.from];
            Vector3 to = _availablePoints[animalData.to];

            // Time runs from 1 to 0, so 1 minus the eased time moves the animal from the from
            // point to the to point.
            animals[index].transform.localPosition = Vector3.Lerp(from, to, 1f - EaseTime(animalData.time));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AdvancedAnimation(int index)
        {
            var animalData = _animalData[index];

            Vector3 from = _availablePoints[animalData.from];
            Vector3 to = _availablePoints[animalData.to];

            // Dividing by the stored distance normalizes the leg direction; the rotation eases
            // toward it at a factor of twice the frame time.
            Vector3 direction = (to - from) / animalData.distanceToTarget;

            animals[index].transform.localRotation = Quaternion.Lerp(animals[index].transform.localRotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * 2f);
            animals[index].transform.localPosition = Vector3.Lerp(from, to, 1f - EaseTime(animalData.time));
            // With |sin| the animal bounces every π / hopSizes seconds, about 0.39 s at 8, peaking
            // at hopHeight.
            animals[index].transform.localPosition += Vector3.up * Mathf.Abs(Mathf.Sin(Time.time * hopSizes + animalData.timeOffset)) * hopHeight;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private float EaseTime(float t)
        {
            // Ease-in-out curve that meets itself at 0.5: the first half gives 2t², and the second
            // half gives 2u(1-u) + 0.5 with u = t - 0.5, so t = 0.75 gives 0.875 and t = 1 gives
            // 1.
            if (t <= 0.5f)
            {
                return 2 * (t * t);
            }
            t -= 0.5f;
            return 2 * t * (1 - t) + 0.5f;
        }

        public Vector3 GetRandomPointInCube()
        {
            // Samples the box's horizontal extents at the center's height, then converts the point
            // to world space.
            return transform.TransformPoint(center + new Vector3(Random.Range(-extents.x, extents.x), 0, Random.Range(-extents.z, extents.z)));
        }

        public void OnDrawGizmosSelected()
        {

            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(center, extents * 2);
        }
        #endregion


        #region Building Behaviour
        public override void InitializeAsPreview(GameObject prefab, Material replaceMaterial = null)
        {
            // Preview instances remove this component, so no animal state or baked points are
            // created for them.
            Destroy(this);
        }
        #endregion
    }
}
