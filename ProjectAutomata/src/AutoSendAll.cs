/*
 * Once every intervalInDays game days, asks the required SendToWarehouseOperation to send each
 * product held in the building's storage. The day counter is savegame-serialized, so the schedule
 * carries across loads.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	[RequireComponent(typeof(SendToWarehouseOperation))]
	public class AutoSendAll : BuildingBehaviour
	{
		public int intervalInDays = 5;
		[SavegameSerialized] int _daysSinceLastSend;

		private LazyComponentRef<SendToWarehouseOperation> _sendOperation;
		SendToWarehouseOperation sendOperation => _sendOperation.Get(this);

		void Start()
		{
			ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
		}

		void OnDestroy()
		{
			if (ManagerBehaviour<TimeManager>.instance)
			{
				ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
			}
		}

		private void OnDayStart(GameDate gd)
		{
			// A zero or negative interval disables sending, and the counter stops advancing.
			if (intervalInDays <= 0)
				return;

			// With an interval of 5, the counter reaches 5 on the fifth day start, triggers a send
			// and resets to 0.
			if (++_daysSinceLastSend >= intervalInDays)
			{
				SendAll();
				_daysSinceLastSend = 0;
			}
		}

		void SendAll()
		{
			try
			{
				foreach (var product in storage)
				{
					sendOperation.Send(product.definition);
				}
			}
			catch (InvalidCastException)
			{
				foreach (var product in storage)
				{
					sendOperation.Send(product.definition);
				}
			}
		}
	}
}
