/*
 * Serializable data class holding a stable and an experimental version string.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class VersionInfo
    {
        public string versionStable;
        public string versionExperimental;
    }
}
