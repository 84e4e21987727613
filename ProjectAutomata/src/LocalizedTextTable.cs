/*
 * Holds inspector-edited localizable strings for edit-mode errors and loading-screen steps,
 * reached through a lazily resolved singleton. The getter first reuses any loaded table and
 * otherwise creates a new GameObject carrying one, so callers never get null. A table created that
 * way has only unset strings.
 */
using UnityEngine;
using System.Linq;

[ProjectAutomata.LocalizedType]
public class LocalizedTextTable : MonoBehaviour
{
    //singleton
    static LocalizedTextTable _instance;

    public static LocalizedTextTable instance
    {
        get
        {
            // Unity's overloaded boolean test also treats a destroyed table as missing, so the
            // lookup runs again after the old one is gone.
            if( !_instance ) {
                // FindObjectsOfTypeAll also returns inactive objects, so a table on a disabled
                // object is still found.
                _instance = Resources.FindObjectsOfTypeAll<LocalizedTextTable>().FirstOrDefault();

                if( !_instance ) {
                    _instance = new GameObject( "LocalizedTextTable" ).AddComponent<LocalizedTextTable>();
                }
            }

            return _instance;
        }
    }
    #region EditMode Hints and Errors
    [Header( "Edit Mode Tooltips and Errors" )]

    [TextArea] public string cannotAfford;
    [TextArea] public string cannotBuildHereError;
    [TextArea] public string cannotConnectError;
    [TextArea] public string cannotPlaceStateConnectionError;
    [TextArea] public string cannotTerraform;
    [TextArea] public string emptyPathError;
    [TextArea] public string invalidPlacement;
    [TextArea] public string logisticalPermitRequiredError;
    [TextArea] public string missingPermit;
    [TextArea] public string overpassBlockedError;
    [TextArea] public string placingPath;
    [TextArea] public string terraformingBlocked;
    #endregion
    #region World Generation and Loading

    //loading screen stuff ==================================================================================================
    [Header( "World Generation and Loading" )]
    [TextArea] public string checkingSavegameIntegrity;
    [TextArea] public string creatingTheMap;
    [TextArea] public string freeplayModeInit;
    [TextArea] public string loadingInterface;
    [TextArea] public string makingSureTheMapIsOk;
    [TextArea] public string managingTheMap;
    [TextArea] public string mapCleanUp;
    [TextArea] public string placingObjects;
    [TextArea] public string placingResources;
    [TextArea] public string preparingWorld;
    [TextArea] public string startingUp;
    #endregion
}
