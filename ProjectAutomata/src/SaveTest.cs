/*
 * Defines two components marked for savegame serialization, where the second holds two saved
 * references to the first.
 */
using UnityEngine;
using ProjectAutomata;

[ProjectAutomata.SavegameEntityComponent]
public class SaveTest : MonoBehaviour
{
    public string debugName;
}

[ProjectAutomata.SavegameEntityComponent]
public class SaveTest2 : MonoBehaviour
{
    [ProjectAutomata.SavegameSerialized]
    public SaveTest saveTest1;
    [ProjectAutomata.SavegameSerialized]
    public SaveTest saveTest2;

    [ContextMenu("test")]
    public void Test()
    {
        // Requires at least two SaveTest components on this GameObject, taken in GetComponents
        // order. Otherwise indexing throws.
        var refs = GetComponents<SaveTest>();
        saveTest1 = refs[0];
        saveTest2 = refs[1];
    }

    [ContextMenu("Debug")]
    public void DebugNames()
    {
        Debug.Log(saveTest1.debugName);
        Debug.Log(saveTest2.debugName);
    }
}
