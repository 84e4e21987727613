/*
 * Base state for a contract between an issuing actor and a delivering actor: how many units of one
 * product are wanted, how many were delivered or reserved, and the ContractsTarget building that
 * receives them. RegisterContract activates the contract, records the accepting actor by id and
 * adds it to the target's list, which is how deliveries get counted. ClearContract removes it from
 * that list again. The accepting actor is stored only as an id and is looked up through the actor
 * manager on each read. After a savegame loads, an active, unfinished contract re-adds itself to
 * its target.
 */
using System.Xml.Serialization;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public abstract class Contract
    {
        [SavegameSerialized]
        protected int _amount;

        [SavegameSerialized]
        protected int _delivered;

        [SavegameSerialized]
        protected int _reserved;

        [SavegameSerialized]
        protected ProductDefinition _product;

        [SavegameSerialized]
        protected IActor _issuer;

        [SavegameSerialized]
        protected ContractsTarget _target;

        [SavegameSerialized]
        protected bool _active;

        [SavegameSerialized]
        protected int _actorId;

        public abstract void Apply();

        public int amount
        {
            get { return _amount;}
            set { _amount = value; }
        }

        public int delivered
        {
            get { return _delivered;}
            set { _delivered = value; }
        }

        public int reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        public ProductDefinition product
        {
            get { return _product; }
            set { _product = value; }
        }

        public IActor issuer
        {
            get { return _issuer;  }
            set { _issuer = value; }
        }

        public ContractsTarget target
        {
            get { return _target; }
            set { _target = value; }
        }

        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// Only the id is kept; the setter dereferences the actor, so a null value throws, while
        /// TransferContract stores -1 for null instead.
        /// </summary>
        public IActor acceptedActor
        {
            get { return ManagerBehaviour<ActorManager>.instance.GetActor(_actorId); }
            set { _actorId = value.id; }
        }

        /// <summary>
        /// Reaching the amount completes the contract; with amount 0 it counts as completed at
        /// once.
        /// </summary>
        public virtual bool completed => delivered >= amount;

        protected IProductStorage _storage => _target?.storage;

        public Contract(IActor issuer, int amount, ContractsTarget target, ProductDefinition product)
        {
            this.issuer = issuer;
            this.amount = amount;
            delivered = 0;
            this.product = product;
            this.target = target;
        }

        public virtual bool RegisterContract(IActor actor)
        {
            // A contract can be registered only once; a second call returns false and keeps the
            // first actor.
            if (_active)
            {
                return false;
            }

            _active = true;
            this._actorId = actor.id;
            // Being in the target's list is what lets its storage callbacks match this actor's
            // deliveries to this contract.
            this.target.AddContract(this);
            return true;
        }

        public void TransferContract(IActor newOwner)
        {
            // Changes only the recorded actor; the target's list and the active flag are left as
            // they are.
            this._actorId = newOwner != null ? newOwner.id : -1;
        }

        public virtual void ClearContract()
        {
            // Clears the delivery origins set up for this product and the accepting actor, then
            // removes the contract from the target so further units are no longer credited.
            CustomDeliveryHelper.ClearOrigins(this._target.logistics, this._product, this.acceptedActor);
            this.target.RemoveContract(this);
        }

        public virtual void OnSavegameDeserialize()
        {
            // The target's list is filled only by registration and by this call, so loaded
            // contracts are counted again only after this runs.
            if (this.active && !this.completed)
            {
                this.target.AddContract(this);
            }
        }
    }
}
