/*
 * Keeps pull, put and stored counts in a three-element int array. Named properties map to fixed
 * indices, and isEmpty is true only when all three are zero. StorageSavegameDictionary saves one
 * such record per product. It writes the product name and then the three counts, and on load it
 * resolves the name back to an asset id.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameSpecialSerialized]
    public class StorageData
    {
        private const int PULL_INDEX = 0;
        private const int PUT_INDEX = 1;
        private const int STORE_INDEX = 2;

        /// <summary>
        /// Only this array is saved; the properties read and write through it.
        /// </summary>
        [SavegameSerialized]
        private int[] _storeData = new int[3];

        /// <summary>
        /// Exposes the backing array itself, so writes through data change pulls, puts and storage
        /// directly.
        /// </summary>
        public int[] data => _storeData;

        public bool isEmpty => _storeData[PULL_INDEX] == 0 && _storeData[PUT_INDEX] == 0 && _storeData[STORE_INDEX] == 0;

        public int pulls
        {
            get => _storeData[PULL_INDEX];
            set => _storeData[PULL_INDEX] = value;
        }

        public int puts
        {
            get => _storeData[PUT_INDEX];
            set => _storeData[PUT_INDEX] = value;
        }

        public int storage
        {
            get => _storeData[STORE_INDEX];
            set => _storeData[STORE_INDEX] = value;
        }
    }

    public class StorageSavegameDictionary : SavegameDictionary<int, StorageData>
    {
        /// <summary>
        /// The three Int32s are read in pulls, puts, storage order, matching SerializeKeyValue.
        /// They are read even when the product can't be resolved, which keeps the stream aligned.
        /// An unresolved product gives key 0 and a false return.
        /// </summary>
        protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<int, StorageData> kvp)
        {
            GameData.instance.TryGetAsset(reader, out ProductDefinition product);

            var storageData = new StorageData();
            storageData.pulls = reader.ReadInt32();
            storageData.puts = reader.ReadInt32();
            storageData.storage = reader.ReadInt32();

            kvp = new KeyValuePair<int, StorageData>(product != null ? product.AssetId : 0, storageData);

            return product;
        }

        protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<int, StorageData> kvp)
        {
            // The asset id key is turned back into a product name, so the save holds names, not
            // ids.
            writer.Write(GameData.instance.GetAsset<ProductDefinition>(kvp.Key).name);
            writer.Write(kvp.Value.pulls);
            writer.Write(kvp.Value.puts);
            writer.Write(kvp.Value.storage);
        }
    }
}
