/*
 * Fills a dispatch ticket with transport jobs created by a subclass, splitting the amount by
 * vehicle capacity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class TransportJobVehicleDispatcher<T> : VehicleDispatcher where T : TransportJob<T>, new()
    {
		protected abstract T CreateTransportJob();

        protected override void SetupTicket(VehicleDispatchTicketHandle ticket, ProductDefinition product, int amount, BuildingLogistics target, List<int> originToDestinationPath, List<int> destinationToOriginPath, TransportOperation operation)
        {
            int capacity = fleet.GetVehicleCapacity(product);
            // Every job is a full load except possibly the last; for example, an amount of 25 with
            // capacity 10 gives CeilToInt(2.5) = 3 jobs of 10, 10 and 5, each sharing the same two
            // paths.
            int jobsRequired = Mathf.CeilToInt((float)amount / capacity);
            for (int i = 0; i < jobsRequired; i++)
            {
                int jobAmount = Mathf.Min(amount, capacity);

                T job = CreateTransportJob();
                job.Setup(logistics, target, product, jobAmount, originToDestinationPath, destinationToOriginPath, operation);
                ticket.EnqueueJob(job);
                amount -= jobAmount;
            }
        }
    }
}
