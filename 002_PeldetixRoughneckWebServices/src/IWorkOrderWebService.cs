/*
 * Read-only WCF contract for WorkOrder records that returns all of them, those changed since a
 * given time, or drafts, and each call can fault with ServerError.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Peldetix.Roughneck.Entities;

namespace Peldetix.Roughneck.WebServices
{
		[ServiceContract]
		public interface IWorkOrderWebService
		{
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<WorkOrder> GetWorkOrders(string authenticationToken);

				/// <summary>
				/// includeDeleted decides whether deleted work orders are returned among those
				/// changed since lastModified.
				/// </summary>
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<WorkOrder> GetModifiedWorkOrders(string authenticationToken, bool includeDeleted, System.DateTime lastModified);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<WorkOrder> GetDraftWorkOrders(string authenticationToken);
		}
}
