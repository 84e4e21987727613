/*
 * Stores a per-product integer limit keyed by product asset id. It saves each entry as the
 * product's name followed by the value, and loads it by resolving that name back to an asset id.
 */
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata
{
    public class MaxAcceptedDictionary : SavegameDictionary<int, int>
    {
        /// <summary>
        /// Reads the product reference first and then the Int32, matching the order
        /// SerializeKeyValue writes them. The Int32 is read even when the product can't be
        /// resolved, which keeps the stream aligned for the next entry. In that case the key is 0
        /// and the method returns false.
        /// </summary>
        protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<int, int> kvp)
        {
            GameData.instance.TryGetAsset(reader, out ProductDefinition product);

            kvp = new KeyValuePair<int, int>(product ? product.AssetId : 0, reader.ReadInt32());

            return product;
        }

        /// <summary>
        /// The key is looked up as a ProductDefinition so its name can be written. The file
        /// therefore stores names, not asset ids.
        /// </summary>
        protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<int, int> kvp)
        {
            var productId = kvp.Key;
            var product = GameData.instance.GetAsset<ProductDefinition>(productId);

            writer.Write(product.name);
            writer.Write(kvp.Value);
        }
    }
}
