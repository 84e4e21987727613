/*
 * Represents a world event that holds a list of effects and a duration. Each IsEventEnded call
 * counts the duration down, unless it equals int.MaxValue, which marks the event as permanent. The
 * hash code is cached after it is first computed, and Equals compares hash codes. Recycle clears
 * the data, the duration, the cached hash and the effects so the instance can be reused.
 */
using System.Collections.Generic;
using System.Text;

namespace ProjectAutomata
{
    public class StaticWorldEvent : WorldEventBase
    {
        public const int INFINITE_DURATION = int.MaxValue;

        public List<WorldEventEffect> effects = new List<WorldEventEffect>(INTERNAL_CAPACITY);

        public bool permanent => _duration == INFINITE_DURATION;

        const int INTERNAL_CAPACITY = 8;
        private int _hashCode = 0;
       
        public override bool IsEventEnded()
        {
            if (!permanent)
            {
                // The decrement comes first: a duration of 1 reports ended on the first call,
                // because it becomes 0.
                return --_duration <= 0;
            }

            return false;
        }

        public void Log(StringBuilder str)
        {
            str.AppendFormat("Id: {0}", this.GetHashCode()).AppendLine();
            str.AppendFormat("Event: {0}", data.eventName).AppendLine();
            str.AppendFormat("Duration: {0}", duration).AppendLine();
            str.AppendLine("Effects:");
            foreach (var effect in effects)
            {
                effect.Log(str);
                str.AppendLine();
            }
        }

        public override bool Equals(object obj)
        {
            return obj.GetHashCode() == GetHashCode();
        }

        /// <summary>
        /// Resetting _hashCode is needed because a cached hash would otherwise carry the previous
        /// event's identity into the reused instance.
        /// </summary>
        public void Recycle()
        {
            _data = null;
            _duration = 0;
            _hashCode = 0;

            effects.Clear();
        }

        /// <summary>
        /// A cached value of 0 means "not computed yet", so a hash that really is 0 is recomputed
        /// on every call. When multiples are disallowed, events that share an eventName get the
        /// same hash and therefore compare equal. Otherwise the base hash keeps each instance
        /// distinct.
        /// </summary>
        public override int GetHashCode()
        {
            if (_hashCode != 0)
            {
                return _hashCode;
            }

            bool allowsMultiple = GetData<StaticWorldEventData>().allowMultiple;
            // Hash code is redefined so we could check perfect equality in the agent's event handling
            _hashCode = allowsMultiple ? base.GetHashCode() : data.eventName.GetHashCode();
            return _hashCode;
        }
    }
}
