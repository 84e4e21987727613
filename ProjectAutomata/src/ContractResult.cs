/*
 * Serializable reward or penalty of a delivery contract: an unsigned money amount plus a sign,
 * which ContractGenerator sets to 1 for a reward and -1 for a penalty.
 */
using System.Xml.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ContractResult
    {
        [SavegameSerialized]
        private ulong _money;

        [SavegameSerialized]
        private int _sign;

        public ulong money
        {
            get
            {
                return _money;
            }
            set
            {
                _money = value;
            }
        }

        public int sign
        {
            get
            {
                return _sign;
            }
            set
            {
                _sign = value;
            }
        }

        public ContractResult()
        {
        }

        public ContractResult(ulong money, int sign)
        {
            this.money = money;
            this.sign = sign;
        }
    }
}
