/*
 * Wanders the wind zone's direction, main strength and turbulence toward random targets, which are
 * redrawn every 10 to 30 seconds of unscaled time by default. Each frame, Update eases the
 * transform rotation and both strengths toward the current targets, so the wind changes gradually.
 * Unscaled time keeps this running while the game is paused or sped up. Other components reach it
 * through the manager instance, for example to read windZone.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [RequireComponent(typeof(WindZone))]
    public class DirectionalWindZoneController : ManagerBehaviour<DirectionalWindZoneController>
    {
        [Header("Config")] public float minMainStrength = 0.1f;
        public float maxMainStrength = 0.5f;
        public float minTurbulence = 0.1f;
        public float maxTurbulence = 0.5f;
        public float minTimeForNextDir = 10f;
        public float maxTimeForNextDir = 30f;

        [Tooltip("Per second in percentage (1 = 100%)")]
        public float dirChange = 0.05f;

        public float strengthChange = 0.2f;

        /// <summary>
        /// Unscaled time at which the next set of targets is drawn.
        /// </summary>
        private float nextUpdate;

        [Header("Debug")] public Quaternion randomDir;
        public float mainTarget;
        public float turbulenceTarget;

        public Vector3 currentDirection => randomDir * Vector3.forward;

        private WindZone _windZone;

        public WindZone windZone
        {
            get
            {
                // Fetched lazily, so it also works when a caller asks before Start;
                // RequireComponent keeps a WindZone on the same object.
                if (_windZone == null)
                {
                    _windZone = GetComponent<WindZone>();
                }
                    
                return _windZone;
            }
        }

        void Start()
        {
            UpdateRandom();
            nextUpdate = Time.unscaledTime + Random.Range(minTimeForNextDir, maxTimeForNextDir);
        }

        void UpdateRandom()
        {
            // A point in the unit circle becomes a horizontal direction; LookRotation uses only
            // its direction, not its length.
            Vector2 pos = Random.insideUnitCircle;
            randomDir = Quaternion.LookRotation(new Vector3(pos.x, 0f, pos.y));

            mainTarget = Random.Range(minMainStrength, maxMainStrength);
            turbulenceTarget = Random.Range(minTurbulence, maxTurbulence);
        }

        void Update()
        {
            // The factor is frame time times rate, so with dirChange 0.05 about 5% of the
            // remaining angle closes per second.
            transform.localRotation = Quaternion.Lerp(transform.localRotation, randomDir, Time.unscaledDeltaTime * dirChange);
            windZone.windMain = Mathf.Lerp(windZone.windMain, mainTarget, Time.unscaledDeltaTime * strengthChange);
            windZone.windTurbulence = Mathf.Lerp(windZone.windTurbulence, turbulenceTarget, Time.unscaledDeltaTime * strengthChange);

            if (nextUpdate < Time.unscaledTime)
            {
                UpdateRandom();
                nextUpdate = Time.unscaledTime + Random.Range(minTimeForNextDir, maxTimeForNextDir);
            }
            
        }
    }
}
