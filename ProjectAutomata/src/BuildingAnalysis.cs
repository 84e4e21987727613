/*
 * Records dated numeric values per analysis item definition for a building and answers totals or
 * averages over all time or over a date range. LogAnalysisData adds today's value to a per-item
 * TimeTree in data and also folds it into a running OverallValue in overallCache. All-time queries
 * read that cache, while range queries walk the tree. Whether a definition sums or averages is
 * read from its processingType at query time. Both dictionaries are saved through the nested
 * SavegameDictionary subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class BuildingAnalysis : BuildingBehaviour
	{
		public IEnumerable<AnalysisItemDefinition> GetAllAnalysisItemDefs()
		{
			// Includes definitions registered by InitializeAnalysisItemDefUsage before any value
			// was logged for them.
			return data.Keys;
		}

		public void InitializeAnalysisItemDefUsages(params AnalysisItemDefinition[] itemDefs)
		{
			foreach (AnalysisItemDefinition itemDef in itemDefs)
			{
				InitializeAnalysisItemDefUsage(itemDef);
			}
		}

		public void InitializeAnalysisItemDefUsage(AnalysisItemDefinition itemDef)
		{
			// Null or already registered definitions are ignored, so repeated calls keep existing
			// history and totals.
			if (itemDef == null || data.ContainsKey(itemDef))
			{
				return;
			}
			// Adds to both dictionaries so the tree and the running total are keyed by the same
			// definitions.
			data.Add(itemDef, new TimeTree<TimeValue>());
			overallCache.Add(itemDef, new OverallValue());
		}

		public List<TimeValue> GetValues(AnalysisItemDefinition itemDef, List<TimeValue> preAlloc = null)
		{
			return GetTree(itemDef).GetAll(preAlloc);
		}

		public void LogAnalysisData(AnalysisItemDefinition itemDef, double analysisValue)
		{
			// Definitions that were never registered are added on their first log, so registering
			// first is optional.
			if (!data.TryGetValue(itemDef, out TimeTree<TimeValue> value))
			{
				value = new TimeTree<TimeValue>();
				data.Add(itemDef, value);
			}
			// The tree is keyed by the current game date, and the stored TimeValue carries that
			// same date.
			value.Add(ManagerBehaviour<TimeManager>.instance.today, new TimeValue
			{
				date = ManagerBehaviour<TimeManager>.instance.today,
				value = analysisValue
			});
			// The running total is kept apart from the tree and is updated on every call.
			if (!overallCache.TryGetValue(itemDef, out OverallValue overallValue))
			{
				overallValue = new OverallValue();
				overallCache.Add(itemDef, overallValue);
			}
			overallValue.AddValue(analysisValue);
		}

		public IEnumerable<TimeValue> GetValues(AnalysisItemDefinition itemDef, GameDate from, GameDate to)
		{
			return GetTree(itemDef).GetInRange(from, to);
		}

		public double GetOverallValue(AnalysisItemDefinition itemDef)
		{
			// The all-time result comes from the cache rather than the tree; an unknown definition
			// gives 0.
			if (!overallCache.TryGetValue(itemDef, out OverallValue value))
			{
				return 0.0;
			}
			return value.GetValue(itemDef.processingType);
		}

		public double GetOverallValue(AnalysisItemDefinition itemDef, GameDate from, GameDate to)
		{
			IEnumerable<TimeValue> inRange = GetValues(itemDef, from, to);
			return AccumulateValue(inRange, itemDef.processingType);
		}

		public double GetLastYearValue(AnalysisItemDefinition itemDef)
		{
			// The range starts on 1 January of the year before today's year and ends 359 days
			// later; both dates go to GetInRange.
			GameDate dateTime = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year;
			dateTime = new GameDate(dateTime.Year, 1, 1);
			GameDate to = dateTime.AddDays(359);
			return GetOverallValue(itemDef, dateTime, to);
		}

		public double GetLastMonthValue(AnalysisItemDefinition itemDef)
		{
			// The range starts on the first day of the previous month and ends 29 days after it.
			GameDate from = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.month;
			from = new GameDate(from.Year, from.Month, 1);
			GameDate to = from.AddDays(29);
			return GetOverallValue(itemDef, from, to);
		}

		public void Remove(GameDate from, GameDate to)
		{
			// Only the dated trees lose entries; the overallCache totals stay as they were, so
			// GetOverallValue without a range still counts the removed values.
			foreach (TimeTree<TimeValue> value in data.Values)
			{
				value.RemoveRange(from, to);
			}
		}

		/// <summary>
		/// Per-definition history keyed by game date.
		/// </summary>
		[SavegameSerialized]
		private DataDictionary data = new DataDictionary();

		/// <summary>
		/// Running sum and entry count per definition, used for all-time results.
		/// </summary>
		[SavegameSerialized]
		private OverallValues overallCache = new OverallValues();

		/// <summary>
		/// Sums every value and, for AVERAGED, divides by the count: 2, 4 and 9 give 15 summed or 5
		/// averaged. An empty range yields 0 because the division is skipped when count is 0.
		/// </summary>
		private double AccumulateValue(IEnumerable<TimeValue> values, AnalysisItemOverallProcessingType processingType)
		{
			double total = 0.0;
			int count = 0;
			foreach (TimeValue value in values)
			{
				total += value.value;
				count++;
			}
			if (processingType == AnalysisItemOverallProcessingType.AVERAGED && count > 0)
			{
				total /= (double)count;
			}
			return total;
		}

		private TimeTree<TimeValue> GetTree(AnalysisItemDefinition itemDef)
		{
			// An unknown definition gets a fresh empty tree that is not stored, so queries never
			// add keys to data.
			if (!data.TryGetValue(itemDef, out TimeTree<TimeValue> value))
			{
				return new TimeTree<TimeValue>();
			}
			return value;
		}

		[SavegameSpecialSerialized]
		public class DataDictionary : SavegameDictionary<AnalysisItemDefinition, TimeTree<TimeValue>>
		{
			/// <summary>
			/// Record layout: the definition name, the entry count, then each entry's date as a day
			/// count followed by its value.
			/// </summary>
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>> kvp)
			{
				writer.Write(kvp.Key.name);
				writer.Write(kvp.Value.count);
				foreach (KeyValuePair<GameDate, TimeValue> item in kvp.Value)
				{
					writer.Write(item.Key.CountDays());
					writer.Write(item.Value.value);
				}
			}

			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>> kvp)
			{
				// The entries below are read even when the definition is not found, so the reader
				// still ends after this record.
				GameData.instance.TryGetAsset(reader, out AnalysisItemDefinition value);
				TimeTree<TimeValue> timeTree = new TimeTree<TimeValue>();
				int entryCount = reader.ReadInt32();
				for (int i = 0; i < entryCount; i++)
				{
					GameDate dateTime = new GameDate(GameDate.MIN_DATE);
					// The stored day number is offset by one from MIN_DATE: a stored 1 becomes
					// MIN_DATE itself, and a stored 3 becomes the date two days after it.
					dateTime = dateTime.AddDays(reader.ReadInt32() - 1);
					timeTree.Add(dateTime, new TimeValue
					{
						date = dateTime,
						value = reader.ReadDouble()
					});
				}
				kvp = new KeyValuePair<AnalysisItemDefinition, TimeTree<TimeValue>>(value, timeTree);
				// False marks a record whose definition could not be resolved.
				return value != null;
			}
		}

		[SavegameSpecialSerialized]
		public class OverallValues : SavegameDictionary<AnalysisItemDefinition, OverallValue>
		{
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<AnalysisItemDefinition, OverallValue> kvp)
			{
				// Record layout: the definition name, the entry count, then the running value.
				writer.Write(kvp.Key.name);
				writer.Write(kvp.Value.entryCount);
				writer.Write(kvp.Value.value);
			}

			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<AnalysisItemDefinition, OverallValue> kvp)
			{
				GameData.instance.TryGetAsset(reader, out AnalysisItemDefinition value);
				// itemDef is filled only when the definition resolves; the count and the value are
				// read either way, so the stream position stays consistent.
				kvp = new KeyValuePair<AnalysisItemDefinition, OverallValue>(value, new OverallValue
				{
					itemDef = ((value != null) ? SavegamePrefabIdentifier.Create(value) : null),
					entryCount = reader.ReadInt32(),
					value = reader.ReadDouble()
				});
				return value != null;
			}
		}

		[Serializable]
		internal class SerializedAnalysis
		{
			public SavegamePrefabIdentifier def;

			public GameDate date;

			public double amount;
		}

		[Serializable]
		public class OverallValue
		{
			public int entryCount;

			public double value;

			public SavegamePrefabIdentifier itemDef;

			public OverallValue()
			{
				entryCount = 0;
				value = 0.0;
			}

			public void AddValue(double value)
			{
				this.value += value;
				entryCount++;
			}

			public double GetValue(AnalysisItemOverallProcessingType processingType)
			{
				if (processingType == AnalysisItemOverallProcessingType.AVERAGED)
				{
					// Divides by at least 1, so a total with no entries yields 0 instead of
					// dividing by zero; a value of 30 over 3 entries gives 10.
					return value / (double)Mathf.Max(entryCount, 1);
				}
				return value;
			}
		}

		[Serializable]
		public struct TimeValue
		{
			/// <summary>
			/// Repeats the date used as this value's key in the tree.
			/// </summary>
			public GameDate date;

			public double value;
		}
	}
}
