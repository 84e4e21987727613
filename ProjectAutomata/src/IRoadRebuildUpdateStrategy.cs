/*
 * Strategy that records tile changes over time and decides which cached paths need rebuilding.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IRoadRebuildUpdateStrategy
    {
        void RegisterChange(float time, List<int> tiles);
        bool NeedsRebuild(CachedPath path);
        void Update();
    }
}
