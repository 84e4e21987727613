namespace ProjectAutomata
{
    /// <summary>
    /// Serializable pollution intensity paired with its falloff value.
    /// </summary>
    [System.Serializable]
    public struct PollutionIntensity
    {
        public float intensity;
        public float falloff;
    }
}
