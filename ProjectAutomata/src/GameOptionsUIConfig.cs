/*
 * Scene component that holds one serialized OptionUIConfig per game option, filled in through the
 * Inspector. Each entry carries a name, a multi-line description and an array of value strings for
 * that option.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
	public class GameOptionsUIConfig : MonoBehaviour {
		public OptionUIConfig onOffOption;
		/// <summary>
		/// Space only adds a gap in the Inspector after onOffOption.
		/// </summary>
		[Space]
		public OptionUIConfig aaOption;
		public OptionUIConfig alertsAudioOption;
		public OptionUIConfig analyticsOption;
		public OptionUIConfig ambientVolumeOption;
		public OptionUIConfig anisoOption;
		public OptionUIConfig aoOption;
		public OptionUIConfig autoSendToWarehouse;
		public OptionUIConfig autosaveIntervalOption;
		public OptionUIConfig autosaveSlotsOption;
		public OptionUIConfig autoWhOption;
		public OptionUIConfig bloomOption;
		public OptionUIConfig cameraParticlesOption;
		public OptionUIConfig cloudsOption;
		public OptionUIConfig fogOption;
		public OptionUIConfig currencyFormat;
		public OptionUIConfig demolishConfirmation;
		public OptionUIConfig dofOption;
		public OptionUIConfig edgeScrollingSpeedOption;
		public OptionUIConfig edgeScrollOption;
		public OptionUIConfig effectsVolumeOption;
		public OptionUIConfig expensePopupsOption;
		public OptionUIConfig flybyMovementSpeedOption;
		public OptionUIConfig flybySensitivityOption;
		public OptionUIConfig fullscreenOption;
		public OptionUIConfig helpTypeOption;
		public OptionUIConfig incomePopupsOption;
		public OptionUIConfig invertedMousePanningOption;
		public OptionUIConfig languageOption;
		public OptionUIConfig logisticRequestsEnabled;
		public OptionUIConfig masterVolumeOption;
		public OptionUIConfig missingInputAlertsOption;
		public OptionUIConfig mouseBuildingRotationOption;
		public OptionUIConfig musicVolumeOption;
		/// <summary>
		/// Data serialized under the field name nonFocusedAudio is loaded into this field.
		/// </summary>
		[FormerlySerializedAs("nonFocusedAudio")]
		public OptionUIConfig nonFocusedAudioOption;
		public OptionUIConfig resolutionOption;
		public OptionUIConfig shadowDistanceOption;
		public OptionUIConfig shadowFilteringOption;
		public OptionUIConfig shadowQualityOption;

		public OptionUIConfig sharpenOption;
		public OptionUIConfig skipIntroOption;
		public OptionUIConfig slowGameOnAuctions;
		public OptionUIConfig storageFullAlertsOption;
		public OptionUIConfig themeOption;
		public OptionUIConfig transportPriorityOption;
		public OptionUIConfig uiScaleOption;
		public OptionUIConfig uiVolumeOption;
		public OptionUIConfig vignetteOption;
		public OptionUIConfig vsyncOption;
		public OptionUIConfig zoomSpeedOption;
		public OptionUIConfig autoWaitTillFullOption;
		public OptionUIConfig tiltShiftDistanceOption;
		public OptionUIConfig tiltShiftStrengthOption;
		public OptionUIConfig seasons;
		public OptionUIConfig resetHelp;
		
		/// <summary>
		/// Serializable lets Unity store these nested entries and edit them in the Inspector.
		/// </summary>
		[Serializable]
		public class OptionUIConfig {
			/// <summary>
			/// TextArea gives the description a multi-line box in the Inspector.
			/// </summary>
			[TextArea]
			public string description;
			public string name;
			public string[] values;
		}
	}
}
