/*
 * Predicts recurring warehouse pulls, optionally filling a supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IWarehousePullPredictor
	{
		List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null);
	}
}
