using UnityEngine;
using Unity.Collections;
using UnityEngine.Rendering;


namespace ProjectAutomata
{
}
