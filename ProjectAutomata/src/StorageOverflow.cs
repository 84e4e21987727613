/*
 * Buffers products that are waiting to enter the IProductStorage on the same GameObject. Every
 * frame, Update puts as much of each buffered entry into that storage as it accepts and removes
 * the accepted amount from the buffer. Whatever is still refused stays buffered for later frames.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class StorageOverflow : MonoBehaviour
    {
        public ProductList productList;
        private IProductStorage _productStorage;
        
        /// <summary>
        /// The storage component is fetched with GetComponent on first use and then cached.
        /// </summary>
        public IProductStorage productStorage
        {
            get
            {
                if (_productStorage == null)
                {
                    _productStorage = GetComponent<IProductStorage>();
                }

                return _productStorage;
            }
        }

        public bool isEmpty => productList.entries.Count <= 0;

        /// <summary>
        /// Starts each instance with a new, empty buffer.
        /// </summary>
        public void Awake()
        {
            productList = new ProductList();
        }

        public void Put(ProductList list)
        {
            productList.Add(list);
        }

        public void Update()
        {
            if(productList.Count() <= 0)
                return;

            // Each entry's remaining amount drops by exactly what the storage accepted. Example: 5
            // buffered and 3 accepted leaves 2 for the next frame.
            foreach (var product in productList)
            {
                int put = productStorage.Put(product.definition, product.amount);
                productList.Remove(product.definition, put);
            }
        }
    }
}
