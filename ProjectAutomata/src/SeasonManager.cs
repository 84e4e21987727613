/*
 * Picks the active season by month and drives its world event and post-processing fades. At
 * startup the season assets fill a twelve-slot month map. Once the world is ready, the manager
 * listens to day starts. Each day it counts down the active season, ends it at zero days left, or
 * starts the month's season if none is active. Starting a season spawns its event and fades its
 * profile in on the current volume. Ending it moves the profile to the last volume, which fades
 * out. All day counts treat a month as 30 days.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    /// <summary>
    /// Handles the currently active season by interfacing with the time and event manager
    /// </summary>
    [SavegameManagerObject]
    public class SeasonManager : ManagerBehaviour<SeasonManager>, ILateWorldReadyListener
    {
        public event Action<SeasonState> onSeasonStartEvent;
        public event Action<SeasonDefinition> onSeasonEndEvent;

        public SeasonDefinition activeSeason => _activeSeasonState?.season;

        /// <summary>
        /// Fraction of the active season already elapsed, in the range 0 to 1: 0 with no season,
        /// and 1 when duration is not positive, which also avoids dividing by zero. Duration 90
        /// with 30 days left gives 1 - 30/90 ≈ 0.67.
        /// </summary>
        public float seasonPercent
        {
            get
            {
                if (activeSeason == null)
                    return 0.0f;
                if (_activeSeasonState.duration <= 0.0f)
                    return 1f;
                return 1.0f - (_activeSeasonState.daysRemaining / _activeSeasonState.duration);
            }
        }

        public PostProcessVolume seasonVolumeCurrent;
        public PostProcessVolume seasonVolumeLast;
        /// <summary>
        /// Upper limit on fade length in days; GetBlendDuration also caps it at half the season's
        /// length.
        /// </summary>
        public int seasonBlendDays = 20;
        public SnowController snowController;

        /// <summary>
        /// Null means no season is active; OnLateWorldBecameReady uses that to choose between
        /// looking up today's season and reapplying the loaded one.
        /// </summary>
        [SavegameSerialized] private SeasonState _activeSeasonState;
        [SavegameSerialized] private SeasonDefinition _lastSeason;
        /// <summary>
        /// Days of fade-out left for _lastSeason, counted down by one each day in
        /// BlendPostProcessing.
        /// </summary>
        [SavegameSerialized] private float _lastSeasonFade;

        private List<SeasonDefinition> _seasons = new List<SeasonDefinition>();
        /// <summary>
        /// Indexed by month minus one; a slot that no season covers stays null, meaning no season
        /// in that month.
        /// </summary>
        private SeasonDefinition[] seasonMap = new SeasonDefinition[12];

        protected override void InitializeSingletonInstance()
        {
            // Assets must be loaded before the map is built from them.
            GameData.instance.GetAssets(_seasons);
            BuildSeasonMap();
            base.InitializeSingletonInstance();
        }

        /// <summary>
        /// Build a mapping of the seasons for quick lookup by month.
        /// </summary>
        private void BuildSeasonMap()
        {
            foreach (var season in _seasons)
            {
                for (int i = 1; i <= seasonMap.Length; i++)
                {
                    int arrIndex = i - 1;
                    // An endMonth below startMonth wraps past year end, and endMonth is exclusive
                    // in both branches. Start 11 and end 3 fill months 11, 12, 1 and 2. A later
                    // season in the list overwrites an earlier one where their months overlap.
                    if (season.endMonth < season.startMonth)
                    {
                        if (i >= season.startMonth ||
                            i < season.endMonth)
                        {
                            seasonMap[arrIndex] = season;
                        }
                    }
                    else if (i >= season.startMonth && i < season.endMonth)
                    {
                        seasonMap[arrIndex] = season;
                    }
                }
            }
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // last one to be ready, since we need the events ready to spawn
            GameOptions.GameOptionsApplied += OnGameOptionsApply;

            UpdatePostProcessing();
            ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
            
            // With no saved season, today's month picks the season and its days left; a loaded
            // state only needs its volume profile and weight reapplied.
            if (_activeSeasonState == null)
            {
                // season should be active now.
                var season = GetActiveSeason(TimeManager.instance.today);
                if (season)
                {
                    SetActiveSeason(season, GetDaysRemaining(season, TimeManager.instance.today), GetTotalDuration(season));
                }
            }
            else
            {
                UpdateCurrentSeasonEffects(_activeSeasonState);
            }
        }

        private void OnGameOptionsApply()
        {
            UpdatePostProcessing();
        }

        private void UpdatePostProcessing()
        {
            // Either volume may be unassigned; both follow the seasons game option.
            if (seasonVolumeLast)
            {
                seasonVolumeLast.enabled = GameOptions.seasons;
            }

            if (seasonVolumeCurrent)
            {
                seasonVolumeCurrent.enabled = GameOptions.seasons;
            }
        }

        /// <summary>
        /// Handle post processing, effects and tracking of our game events.
        /// </summary>
        private void OnDayStart(GameDate date)
        {
            if (_activeSeasonState != null)
            {
                // A season with zero or negative duration never counts down or ends here.
                if (_activeSeasonState.duration > 0)
                {
                    // A season ends on the day start that finds zero days left. The next season is
                    // only looked up on the following day start, because the lookup sits in the
                    // other branch.
                    if (_activeSeasonState.daysRemaining > 0)
                    {
                        _activeSeasonState.daysRemaining--;
                        UpdateCurrentSeasonEffects(_activeSeasonState);
                    }
                    else
                    {
                        EndSeason();
                    }
                }
            }
            else
            {
                // these checks arent very resource intensive
                var season = GetActiveSeason(date);
                if (season)
                {
                    SetActiveSeason(season, GetDaysRemaining(season, date), GetTotalDuration(season));
                }
            }

            // Runs every day, even with no active season, so the previous season keeps fading out
            // between seasons.
            BlendPostProcessing();
        }

        private void BlendPostProcessing()
        {
            if (_lastSeason)
            {
                var blendDuration = GetBlendDuration(_lastSeason);
                // The decrement inside Max both lowers the counter and clamps it at zero. With a
                // blend of 20, the weights step 19/20, 18/20, … down to 0.
                _lastSeasonFade = Mathf.Max(_lastSeasonFade -= 1.0f, 0.0f);
                var lerp = _lastSeasonFade / blendDuration;
                seasonVolumeLast.weight = lerp;
                // At zero the profile is released and _lastSeason cleared, so blending stops on
                // later days.
                if (_lastSeasonFade <= 0.0f)
                {
                    _lastSeason = null;
                    seasonVolumeLast.sharedProfile = null;
                }
            }
        }

        private void UpdateCurrentSeasonEffects(SeasonState state)
        {
            if (state.season == null)
                return;
            
            seasonVolumeCurrent.sharedProfile = state.season.postProcessProfile;
            var blendDuration = GetBlendDuration(state.season);
            // Weight rises linearly during the first blendDuration days and then holds at 1.
            // Duration 90, blend 20 and 85 days left give (90 - 85) / 20 = 0.25. A season joined
            // partway through, past that window, starts at full weight.
            if (state.daysRemaining > state.duration - blendDuration)
            {
                var lerp = (state.duration - state.daysRemaining) / blendDuration;
                seasonVolumeCurrent.weight = lerp;
            }
            else
            {
                seasonVolumeCurrent.weight = 1.0f;
            }
        }

        private void OnSeasonStart(SeasonState state)
        {
            SpawnSeasonEvent(state);
            UpdateCurrentSeasonEffects(_activeSeasonState);
            onSeasonStartEvent?.Invoke(state);
        }

        private void SpawnSeasonEvent(SeasonState state)
        {
            if (state.season.seasonEvent == null)
                return;

            // A difficulty event-chance modifier of zero suppresses season events entirely.
            if (Mathf.Approximately(ManagerBehaviour<GameParametersManager>.instance.difficulty.eventChanceModifier, 0.0f))
                return;
            
            var creationParams = WorldEventCreationParams.GetFromPool();
            // The event lasts for the rest of the season, rounded to whole days, and is forced to
            // fire.
            creationParams.duration = Mathf.RoundToInt(state.daysRemaining);
            creationParams.difficulty = 0;
            creationParams.forceEvent = true;
            ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(state.season.seasonEvent, Player.activeActor.worldEvents, creationParams);
        }
        
        private void OnSeasonEnd(SeasonDefinition season)
        {
            seasonVolumeCurrent.sharedProfile = null;
            seasonVolumeCurrent.weight = 0.0f;
            // The ending profile moves to the last-season volume at full weight, and the fade
            // counter starts at the blend duration so BlendPostProcessing can fade it out.
            _lastSeason = season;
            _lastSeasonFade = GetBlendDuration(season);
            seasonVolumeLast.sharedProfile = season.postProcessProfile;
            seasonVolumeLast.weight = 1.0f;
            onSeasonEndEvent?.Invoke(season);
        }

        private bool EndSeason()
        {
            if (_activeSeasonState != null)
            {
                // OnSeasonEnd must run before the state is cleared, because it reads the season
                // from it.
                OnSeasonEnd(_activeSeasonState.season);
                _activeSeasonState = null;
                return true;
            }

            return false;
        }

        [SavegameSpecialSerialized]
        public class SeasonState
        {
            [SavegameSerialized] public SeasonDefinition season;
            [SavegameSerialized] public float daysRemaining;
            [SavegameSerialized] public float duration;
        }

        private bool SetActiveSeason(SeasonDefinition season, int daysRemaining, int duration)
        {
            // Asking for the season already active changes nothing and returns false; any other
            // season ends the current one first, so every start is preceded by the end of the
            // previous season.
            if (_activeSeasonState == null || _activeSeasonState.season != season)
            {
                EndSeason();

                _activeSeasonState = new SeasonState()
                {
                    daysRemaining = daysRemaining,
                    duration = duration,
                    season = season,
                };
                
                // Runs after assignment because UpdateCurrentSeasonEffects reads
                // _activeSeasonState.
                OnSeasonStart(_activeSeasonState);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts 30-day months up to the exclusive endMonth, then subtracts the day of the month.
        /// Season 11–3 on month 12, day 10 gives (12 - 12 + 3) * 30 - 10 = 80. The same season on
        /// month 1, day 10 gives (3 - 1) * 30 - 10 = 50.
        /// </summary>
        private int GetDaysRemaining(SeasonDefinition season, GameDate today)
        {
            if (season.endMonth < season.startMonth)
            {
                if (today.Month >= season.startMonth)
                {
                    // days remaining would be same year
                    return (12 - today.Month + season.endMonth)* 30 - today.Day;
                }
                
                // days remaining are in the next year
                return (season.endMonth - today.Month) * 30 - today.Day;
            }
            return (season.endMonth - today.Month) * 30 - today.Day;
        }

        private int GetBlendDuration(SeasonDefinition season)
        {
            // Integer division, so a 90-day season with the default 20 gives min(45, 20) = 20.
            return Mathf.Min(GetTotalDuration(season) / 2, seasonBlendDays);
        }

        private int GetTotalDuration(SeasonDefinition season)
        {
            if (season.endMonth < season.startMonth)
            {
                // Wrapping season 11–3 gives (12 - 11 + 3) * 30 = 120 days.
                return (12 - season.startMonth + season.endMonth) * 30;
            }

            return (season.endMonth - season.startMonth) * 30;
        }

        private SeasonDefinition GetActiveSeason(GameDate date)
        {
            // The clamp keeps out-of-range months on the first or last slot; the result is null
            // when no season covers the month.
            return seasonMap[Mathf.Clamp(date.Month - 1, 0, seasonMap.Length - 1)];
        }
    }
}
