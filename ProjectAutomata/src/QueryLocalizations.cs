/*
 * ScriptableObject of plain strings for query texts: house tier, dead and capacity parameters plus
 * status words.
 */
using UnityEngine;

namespace ProjectAutomata
{
[CreateAssetMenu(menuName = "Rise of Industry/Localization/Properties/Query Localizations")]
public class QueryLocalizations : ScriptableObject
{
    public string houseTierParameter;
    public string houseDeadParameter;
    public string houseCapacity;
    
    public string dead;
    public string working;
    public string notOnMap;
}
}
