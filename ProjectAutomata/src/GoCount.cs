/*
 * Adds an editor context menu action that logs how many Transforms this object and its active
 * descendants have, itself included.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class GoCount : MonoBehaviour
  {
    [ContextMenu("Count children")]
    private void Count()
    {
      Debug.Log(this.GetComponentsInChildren<Transform>().Length);
    } 
  }
}
