/*
 * Inspector settings for RegionZones setup: thread count, sampling fraction, validation radius,
 * center spacing and attempt budget.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{

[Serializable]
public class RegionZonesEvaluationParameters
{
	public int threadCount = 4;

	[Range(0f, 1f)]
	public float samplingRate = 0.2f;

	public int radius = 10;

	public int minDistanceBetweenCenters = 40;

	public int findCentersPanic = 1000;
}

}
