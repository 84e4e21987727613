/*
 * Base type for one budget row. It holds name, colour, icon, enabled and hover state, the
 * aggregated total and its formatted text, and a point series for the graph. Subclasses compute
 * the total and the series in SetDataRange. SetPeriod converts a period ending today into that
 * range. The toggles flip state and notify listeners through the optional callbacks.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public abstract class BudgetViewModelEntry
	{
		public Action<BudgetViewModelEntry, bool> OnEnabledChanged;
		public Action<BudgetViewModelEntry, bool> OnHoverChanged;

		public bool hovered;

		public enum EntryType { Currency, Percentage, Amount }
		public abstract List<Vector2> historicalData { get; }

		public virtual bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public virtual string name
		{
			get { return _name; }
		}

		public virtual Color color
		{
			get { return _color; }
		}

		public virtual double aggregatedData
		{
			get { return _aggregatedData; }
		}

		public virtual SVGAsset icon
		{
			get { return _icon; }
		}

		public virtual string aggregatedDataString
		{
			get { return _aggregatedDataString; }
		}

		public EntryType entryType
		{
			get { return _entryType; }
		}

		protected string _name = "";
		protected double _aggregatedData;
		protected bool _enabled = true;
		protected Color _color;
		protected SVGAsset _icon;
		protected String _aggregatedDataString = "";
		protected EntryType _entryType;

		public virtual void SetPeriod(GamePeriod period)
		{
			// The start date is today minus the period, with no clamping. BudgetCatVMEntry
			// overrides this to clamp negative dates.
			SetDataRange(ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
		}

		public abstract string FormatData(float data);
		public abstract void SetDataRange(GameDate fromDate, GameDate toDate);

		public void ToggleEnabled()
		{
			this.enabled = !this.enabled;
			// The toggle goes through the virtual enabled property, so an overriding setter runs,
			// and listeners receive the new value.
			OnEnabledChanged?.Invoke(this, this.enabled);
		}

		public void ToggleHover()
		{
			Debug.Log("Hovered Changed");
			hovered = !hovered;
			// Listeners are optional. With none attached, only the flag flips.
			OnHoverChanged?.Invoke(this, hovered);
		}
	}
}
