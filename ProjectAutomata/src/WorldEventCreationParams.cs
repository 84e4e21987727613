namespace ProjectAutomata
{
    public class WorldEventCreationParams
    {
        /// <summary>
        /// Instances are reused, so every field must be reset in ResetVariablesToDefault.
        /// </summary>
        private static readonly Pool<WorldEventCreationParams> _pool = new Pool<WorldEventCreationParams>(3);

        public WorldEventCreationParams()
        {
            ResetVariablesToDefault();
        }

        /// <summary>
        /// Event will be applied in this region.
        /// If set to null - region will be picked at random every time event is created.
        /// </summary>
        public Region region;

        /// <summary>
        /// Sets event duration to infinity.
        /// </summary>
        public bool permanent;

        /// <summary>
        /// Force event even if catalyst conditions not met.
        /// </summary>
        public bool forceEvent;

        /// <summary>
        /// If you what to forcefully set effect settings on creation, you can pas this params.
        /// </summary>
        public WorldEventEffectBuildSettings[] settings;

        /// <summary>
        /// Multiply modifier value on creation.
        /// </summary>
        public float modifierMult = 1f;

        /// <summary>
        /// Multiply duration on creation.
        /// </summary>
        public float durationMult = 1f;

        /// <summary>
        /// Skip default data duration calculation.
        /// </summary>
        public int? duration = null;

        /// <summary>
        /// Uses custom difficulty to build an event instead of the world one.
        /// </summary>
        public int? difficulty = null;

        /// <summary>
        /// Additional data to add effects on creation for defined data. 
        /// In <see cref="WorldEventCreator.CreateStaticEvent"/> it can be applied on top of <see cref="StaticWorldEventData"/>.
        /// </summary>
        public WorldEventEffectData[] additionalEffects;

        /// <summary>
        /// Any new field must be reset here too, or recycled params will carry old values.
        /// </summary>
        private void ResetVariablesToDefault()
        {
            this.region = null;
            this.permanent = false;
            this.forceEvent = false;
            this.settings = null;
            this.modifierMult = 1;
            this.durationMult = 1;
            this.additionalEffects = null;
            this.duration = null;
            this.difficulty = null;
        }

        public static WorldEventCreationParams GetFromPool()
        {
            return _pool.Get(growCount: 16);
        }

        /// <summary>
        /// Callers must not use parameters after this; CreateStaticEvent recycles params it is
        /// given.
        /// </summary>
        public static void RecycleInPool(WorldEventCreationParams parameters)
        {
            parameters.ResetVariablesToDefault();
            _pool.Recycle(parameters);
        }
    }
}
