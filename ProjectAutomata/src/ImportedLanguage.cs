/*
 * Builds an in-memory ImportedLanguage asset from a tab-separated text file, named after the file
 * without its extension. Each non-empty line with at least two columns becomes one key/value pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    public class ImportedLanguage : ScriptableObject {
	    public LanguageData.LanguageKey[] keys;

	    public static ImportedLanguage FromFile(string path) {
		    var result = new List<LanguageData.LanguageKey>();
		    foreach (string line in File.ReadAllLines(path)) {
			    if (string.IsNullOrEmpty(line)) {
				    continue;
			    }
			    string[] split = line.Split('\t');
			    if (split.Length < 2) {
				    continue;
			    }
			   
			    string key = split[0];
			    // Middle columns are ignored. For example, "menu.play\tPlay\tJouer" gives the key
			    // "menu.play" with the value "Jouer". Literal backslash-n pairs then become real
			    // newlines.
			    string value = split[split.Length - 1];
			    // Replace newline characters.
			    value = value.Replace("\\n", "\n");
			    result.Add(new LanguageData.LanguageKey(key, value));
		    }
			 
		    ImportedLanguage asset = CreateInstance<ImportedLanguage>();
		    asset.name = System.IO.Path.GetFileNameWithoutExtension(path);
		    asset.keys = result.ToArray();
		    return asset;
	    }
    }
}
