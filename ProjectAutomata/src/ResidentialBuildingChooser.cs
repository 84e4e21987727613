/*
 * Adds an empty building component, tracked by savegames, with no members of its own.
 */
using UnityEngine;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class ResidentialBuildingChooser : BuildingBehaviour
{
}
