using System;

namespace ProjectAutomata
{
    /// <summary>
    /// Savegame updater attribute containing
    /// the version info for which the updater
    /// should be used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SavegameUpdaterAttribute : Attribute
    {
        /// <summary>
        /// Savegame version the updater needs to migrate.
        /// </summary>
        public int version
        {
            // The updater runs while the save is still at this version and moves it to the next
            // one, so saves at this version or older get it.
            get; set;
        }

        /// <summary>
        /// Order of updaters with the same version to ensure correct
        /// update order.
        /// </summary>
        public int order
        {
            // Lower values run first among updaters that share a version.
            get; set;
        }
    }
}
