/*
 * A single on-screen panel describing one vehicle's current job. Awake registers the shared
 * instance, hides it and adds an escape handler. Open activates it for a vehicle. Each Update
 * copies the names of the job's origin and destination and the remaining distance into plain
 * fields, pins the panel above the vehicle on screen, and closes it once the vehicle has no job
 * data.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace ProjectAutomata
{
    public class VehicleTooltipData
    {
        public GameObject       origin;
        public GameObject       destination;
    }

    public class VehicleTooltip : MonoBehaviour
    {
        public static VehicleTooltip instance;

        #region Fields

        public string originEntity;
        public string originSettlement;
        public string destinationEntity;
        public string destinationSettlement;
        public int destinationDistance;
        public Vehicle vehicle;

        #endregion

        #region Properties

        /// <summary>
        /// With no vehicle, the lifted comparison null &gt; 0 is false, so no vehicle means no
        /// product carried.
        /// </summary>
        public bool carriesProduct => vehicle?.productStorage.Count(null) > 0;

        public Product firstProduct => vehicle?.productStorage?.FirstOrDefault();

        /// <summary>
        /// Null when there is no vehicle, no active job or no tooltip data; Update closes the panel
        /// in any of these cases.
        /// </summary>
        private VehicleTooltipData dataReference => vehicle?.activeJob?.tooltipData;

        public bool isFollowing
        {
            get
            {
                return vehicle && ManagerBehaviour<CameraManager>.instance.activeMode.followingObject == vehicle.gameObject;
            }
        }

        #endregion

        public static void Open(Vehicle vehicle)
        {
            instance.gameObject.SetActive(true);
            // The direct Update call fills the fields and position immediately rather than on the
            // next frame; with no active job, it closes the panel again at once.
            instance.vehicle = vehicle;
            instance.Update();
        }

        public void Follow()
        {
            ManagerBehaviour<CameraManager>.instance.Follow(vehicle.gameObject);
        }

        public static void CloseTooltip()
        {
            instance.gameObject.SetActive(false);
        }

        public void _CloseTooltip()
        {
            CloseTooltip();
        }

        void Awake()
        {
            instance = this;
            _CloseTooltip();
            // The escape handler returns true only when it actually closed a visible panel.
            ManagerBehaviour<EscapeControl>.instance.RegisterHandler((() =>
            {
                if (gameObject.activeSelf)
                {
                    CloseTooltip();
                    return true;
                }
                return false;
            }), 301);
        }

        public Vector3 offset = new Vector3(0, 30f, 0);

        void Update()
        {
            if (dataReference == null)
            {
                CloseTooltip();
                return;
            }

            originEntity = LogisticsHelper.GetEntityName(dataReference.origin);
            originSettlement = LogisticsHelper.GetCityName(dataReference.origin);
            destinationEntity = LogisticsHelper.GetEntityName(dataReference.destination);
            destinationSettlement = LogisticsHelper.GetCityName(dataReference.destination);
            destinationDistance = vehicle.mover.distance;

            // The offset is in screen pixels, added after projecting the vehicle's position; the
            // depth is then dropped.
            Vector3 p = Camera.main.WorldToScreenPoint(vehicle.transform.position) + offset;
            p.z = 0f;
            gameObject.transform.position = p;
        }
    }
}
