/*
 * Saved reference to one event target. Its id, target type and seed are stored, and the target
 * object is resolved lazily through the type and cached in memory only.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PrAndMarketingEventTarget
    {
        [SavegameSerialized]
        private string _id;
        [SavegameSerialized]
        private PrAndMarketingEventTargetType _type;
        [SavegameSerialized]
        private int _seed;
        [SavegameSerialized]
        private string _serializedTargetData;
        private object _targetObject;

        public PrAndMarketingEventTarget()
        {
        }

        public PrAndMarketingEventTarget(string id, PrAndMarketingEventTargetType type, int seed)
        {
            _id = id;
            _type = type;
            _seed = seed;
        }

        public string id => _id;

        public object GetTargetObject(SettlementBase settlement)
        {
            if (_targetObject == null)
                _targetObject = _type.GetTargetObject(settlement, _seed, ref _serializedTargetData);
            return _targetObject;
        }

        public string GetTargetObjectName(SettlementBase settlement)
        {
            return _type.GetTargetObjectName(GetTargetObject(settlement));
        }
    }
}
