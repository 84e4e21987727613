/*
 * Pools LogisticRequest objects: new ones come from LogisticRequest.Create, and returned ones are
 * cleared. It also exposes the localization used for request names through a static accessor.
 */
using UnityEngine;

namespace ProjectAutomata {
    [SavegameManagerObject(queue = 301)]
    public class LogisticRequestManager : PooledEntityManager<LogisticRequest>
    {
        public LogisticNetworkLocalization localization;

        public static LogisticNetworkLocalization networkLocalization =>
            ((LogisticRequestManager) instance).localization;
        
        protected override LogisticRequest PoolConstructor() 
            => LogisticRequest.Create();
        protected override void PoolOnReturn(LogisticRequest entity) => entity.Clear();
    }
}
