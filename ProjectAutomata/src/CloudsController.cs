/*
 * Drifts cloud-shadow opacity and coverage over game time, and each frame keeps the clouds'
 * direction and speed in step with the wind and the camera lighting. Start subscribes to day and
 * month ends and rolls the first random signs for both drift steps. Each month end re-rolls those
 * signs, and each day end adds the steps to the current values, clamped to the serialized ranges.
 * Update copies the clouds option into the component's enabled flag, so while clouds are off the
 * per-frame sync, the daily drift and the monthly drift all stop.
 */
using System;
using UnityEngine;
using JaldeTro;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class CloudsController : MonoBehaviour
    {
        [SerializeField] private float _deltaChange;
    
        [SerializeField] private RangedFloat _coverageRange;
        [SerializeField] private RangedFloat _opacityRange;
    
        [SerializeField] private Transform _wind;
    
        [SerializeField] private CloudShadows _clouds;

        public bool cloudsEnabled
        {
            get => _clouds.enabled;
            set => _clouds.enabled = value;
        }
        
        private PostProcessLayer _cameraPostProcessingLayer;
    
        private float _opacityDelta;
        private float _coverageDelta;

        private void Start()
        {
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;

            // Cached once here; UpdateClouds reads it every frame without a null check.
            _cameraPostProcessingLayer =
                ManagerBehaviour<CameraManager>.instance.targetCamera.GetComponent<PostProcessLayer>();

            MonthlyUpdate();
        }

        private void OnDestroy()
        {
            // Unsubscribing is skipped when the manager object no longer exists, for example
            // during scene teardown.
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        private void Update()
        {
            cloudsEnabled = GameOptions.cloudsSetting == OnOffSetting.ON;
            
            if(cloudsEnabled)
                UpdateClouds();
        }

        private void UpdateClouds()
        {
            // Yaw of 0 gives a direction modifier of 180, and yaw of 90 gives 90.
            _clouds.DirectionModifier = 180 - _wind.rotation.eulerAngles.y;
        
            LightingProperties lp = _cameraPostProcessingLayer.GetSettings<LightingProperties>();
            // The layer may not supply these settings; the speed then keeps its last value.
            if (lp)
            {
                _clouds.SpeedMultiplier = lp.cloudSpeed.value;
            }
        }

        private void DailyUpdate()
        {
            // Example: opacity 0.5, delta -0.1 and range 0.3 to 1 give 0.4, then 0.3, and it stays
            // at 0.3 until a month end flips the sign.
            _clouds.OpacityMultiplier = Mathf.Clamp(_clouds.OpacityMultiplier + _opacityDelta, _opacityRange.minValue,
                _opacityRange.maxValue);
            _clouds.CoverageModifier = Mathf.Clamp(_clouds.CoverageModifier + _coverageDelta, _coverageRange.minValue,
                _coverageRange.maxValue);
        }
    
        private void MonthlyUpdate()
        {
            // Each step is plus or minus _deltaChange with even odds, rolled separately for
            // opacity and coverage.
            _opacityDelta = _deltaChange * (UnityEngine.Random.value < 0.5f ? 1:-1);
            _coverageDelta = _deltaChange * (UnityEngine.Random.value < 0.5f ? 1:-1);
        }

        private void OnDayEnd(GameDate gd)
        {
            if (!cloudsEnabled)
                return;
        
            DailyUpdate();
        }
    
        private void OnMonthEnd(GameDate gd)
        {
            if (!cloudsEnabled)
                return;
        
            MonthlyUpdate();
        }
    }
}
