/*
 * Empty component; its presence on a GameObject is the only information it carries.
 */
using UnityEngine;

namespace ProjectAutomata
{
public class NonLocalized : MonoBehaviour
{
}
}
