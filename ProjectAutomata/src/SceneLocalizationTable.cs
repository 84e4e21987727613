/*
 * Localization table whose targets are the root objects of the active scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
public class SceneLocalizationTable : HardcodedLocalizationTable
{
    protected override IEnumerable<UnityEngine.Object> GetLocalizationTargets()
    {
        return SceneManager.GetActiveScene().GetRootGameObjects();
    }

    protected override bool ShouldLocalizeGameObject(GameObject go)
    {
        // GameObjects that carry their own LocalizationTable are skipped, in addition to whatever
        // the base filter excludes.
        return base.ShouldLocalizeGameObject(go) && !go.GetComponent<LocalizationTable>();
    }
}
}
