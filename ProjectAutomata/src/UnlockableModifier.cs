/*
 * Holds a list of modifier values for a building and an index into it. SetIndex moves the index
 * only to an entry whose matching tech tree unlock the owner has reached, then notifies
 * valueChanged listeners with the new value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public abstract class UnlockableModifier : BuildingBehaviour
{
	public List<float> modifierValues;

	[GameDataObjectProperty(typeof(TechTreeUnlock), null)]
	public List<TechTreeUnlock> unlocks;

	[SavegameSerialized]
	protected int _modifierValueIndex;

	private LazyComponentRef<TechTreeAgent> _techTreeAgent;

	/// <summary>
	/// The setter writes the index directly, with no range or unlock check and no valueChanged
	/// event.
	/// </summary>
	public int modifierValueIndex
	{
		get
		{
			return _modifierValueIndex;
		}
		set
		{
			_modifierValueIndex = value;
		}
	}

	public float modifierValue => modifierValues[_modifierValueIndex];

	public ITechTreeAgent techTreeAgent => building.buildingOwner.Get<ITechTreeAgent>();

	public event Action<UnlockableModifier, float> valueChanged;

	/// <summary>
	/// Treated as unlocked when the owner has no tech tree agent, when the index has no entry in
	/// unlocks, or when that entry is null.
	/// </summary>
	public bool IsUnlocked(int index)
	{
		if (techTreeAgent == null)
		{
			return true;
		}
		if (index < 0 || index >= unlocks.Count)
		{
			return true;
		}
		if (!unlocks[index])
		{
			return true;
		}
		return techTreeAgent.IsUnlocked(unlocks[index]);
	}

	public void SetIndex(int index)
	{
		if (index < 0 || index >= modifierValues.Count)
		{
			throw new InvalidOperationException();
		}
		// Selecting the current index or a locked one is silently ignored; only an index outside
		// modifierValues throws.
		if (_modifierValueIndex != index && IsUnlocked(index))
		{
			_modifierValueIndex = index;
			this.valueChanged?.Invoke(this, modifierValue);
		}
	}
}
