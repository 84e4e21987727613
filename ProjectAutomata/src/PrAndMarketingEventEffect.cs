/*
 * A saved instance of one event effect, pairing an effect type asset with a target id and a fixed
 * modifier. Apply and Revert pass the stored modifier to the type, so both use the same value. The
 * type decides how a revert undoes an apply.
 */
namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PrAndMarketingEventEffect
    {
        [SavegameSerialized]
        private string _id;
        /// <summary>
        /// Kept only as a string. Apply and Revert work on an already resolved
        /// PrAndMarketingEventTarget passed in by the caller.
        /// </summary>
        [SavegameSerialized]
        private string _target;
        [SavegameSerialized]
        private PrAndMarketingEventEffectType _type;
        [SavegameSerialized]
        private float _modifier;

        public PrAndMarketingEventEffect()
        {
        }

        public PrAndMarketingEventEffect(string id, string target, PrAndMarketingEventEffectType type, float modifier)
        {
            this._id = id;
            this._target = target;
            this._type = type;
            this._modifier = modifier;
        }

        public string id => _id;

        public string target => _target;

        public PrAndMarketingEventEffectType type => _type;

        public float modifier => _modifier;

        /// <summary>
        /// _type must be set, or this call fails with a null reference.
        /// </summary>
        public void Apply(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target)
        {
            _type.Apply(settlement, actor, target, _modifier);
        }

        public void Revert(SettlementBase settlement, IActor actor, PrAndMarketingEventTarget target)
        {
            _type.Revert(settlement, actor, target, _modifier);
        }
    }
}
