/*
 * Predicts recurring warehouse pushes, optionally filling a supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IWarehousePushPredictor
	{
		List<PredictedRecurringTransport> GetPredictedPush( List<PredictedRecurringTransport> preAlloc = null ); 
	}
}
