/*
 * Loads a .lang file as an ImportedLanguage asset through that type's own file reader, with load
 * order 1000.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [AssetLoader(fileEnding="lang", order = 1000)]
    public class ImportedLanguageLoader : IAssetLoader
    {
        public void Load(string file, List<Object> loadedAssets)
        {
            loadedAssets.Add(ImportedLanguage.FromFile(file));
        }
    }
}
