/*
 * Declares a MonoBehaviour with no members, so the component adds no behaviour of its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata {
  public class HelpSystemUI : MonoBehaviour {
  }
}
