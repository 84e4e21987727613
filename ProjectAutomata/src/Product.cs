/*
 * Holds a product stack: a ProductDefinition plus an integer amount. Stacks are either built fresh
 * by Create, which rejects a null definition, or reused from a shared static pool through
 * GetPooled and Return. Equality and hashing look only at the definition, so stacks of the same
 * product compare equal whatever their amounts.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    [Serializable, SavegameSpecialSerialized]
    public class Product
    {
        /// <summary>
        /// The pool factory uses the public parameterless constructor, so a pooled instance has no
        /// definition until GetPooled assigns one.
        /// </summary>
        static ObjectPool<Product> _productPool = new ObjectPool<Product>(() => new Product());
	
        [SerializeField, SavegameSerialized, GameDataObjectProperty(typeof(ProductDefinition), null)] public ProductDefinition _definition;

        [SavegameSerialized, FormerlySerializedAs("Amount")] public int amount;

        public static Product Create(ProductDefinition definition, int amount)
        {
            return new Product(definition, amount);
        }

        /// <summary>
        /// Unlike Create, this makes no null check; the reused object's previous definition and
        /// amount are simply overwritten.
        /// </summary>
        public static Product GetPooled(ProductDefinition definition, int amount = 0)
        {
            Product o = _productPool.Get();
            o.definition = definition;
            o.amount = amount;
            return o;
        }

        public static void Return(Product product)
        {
            _productPool.Return(product);
        }

        public ProductDefinition definition
        {
            get => _definition;
            private set => _definition = value;
        }

        public DataCategory category => definition.category;

        private Product(ProductDefinition definition, int amount)
        {
            if (definition == null) throw new NullReferenceException("Product definition cannot be null!");

            this.definition = definition;
            this.amount = amount;
        }

        public Product() {}

        /// <summary>
        /// An exact type match is required, so a subclass instance never equals a Product. Amount
        /// is ignored, so 5 and 20 units of one definition are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(Product))
                return false;

            Product casted = (Product)obj;
            return definition == casted.definition;
        }

        /// <summary>
        /// Hashes the same field Equals compares, so equal products hash alike; it requires a
        /// definition to be set.
        /// </summary>
        public override int GetHashCode()
        {
            return definition.GetHashCode();
        }
    }
}
