/*
 * Localized general-purpose UI strings, grouped into nested serializable sections and held by a
 * ScriptableObject that publishes itself through the static instance while enabled.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
[CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/General Localizations")]
public class GeneralLocalizations : ScriptableObject
{
    /// <summary>
    /// Set by OnEnable; readers get null before any asset has been enabled and after the current
    /// one is disabled.
    /// </summary>
    public static GeneralLocalizations instance { get; private set; }

    [LocalizedType]
    [Serializable]
    public class UI
    {
        public string enabled;
        public string disabled;
        public string warning;

        public string ok;
        public string cancel;
        public string reset;
        public string resetHelpTooltip;
        public string none;

        public string couldNotStartGame;
        public string invalidHeightmap;

        public string select;
    }

    /// <summary>
    /// Inside GeneralLocalizations the name Time refers to this nested class, so UnityEngine.Time
    /// has to be written fully qualified here.
    /// </summary>
    [LocalizedType]
    [Serializable]
    public class Time
    {
        public string year;
        public string years;

        public string day;
        public string days;

        public string month;
        public string months;
    }

    [LocalizedType]
    [Serializable]
    public class Terrain
    {
        public string ground;
        public string water;
        public string all;
    }

    [LocalizedType]
    [Serializable]
    public class WorldGen
    {
        public string worldGenFail;
        public string noRegionsFound;
        public string invalidHeightmap;
        public string notEnoughTiles;
        public string notEnoughFlatSpots;
        public string regionsTooClose;
    }

    public UI ui;
    public Time time;
    public Terrain terrain;
    public WorldGen worldGen;

    void OnEnable()
    {
        instance = this;
    }

    void OnDisable()
    {
        // Clears the reference only if this asset still holds it, so disabling an older asset
        // cannot wipe out a newer one that took over.
        if(instance == this)
            instance = null;
    }
}
}
