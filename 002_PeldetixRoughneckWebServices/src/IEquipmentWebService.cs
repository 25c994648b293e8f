/*
 * Read-only WCF contract for Equipment records that returns the full set, the set changed since a
 * given time, or drafts, and each call can fault with ServerError.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Peldetix.Roughneck.Entities;

namespace Peldetix.Roughneck.WebServices
{
		[ServiceContract]
		public interface IEquipmentWebService
		{
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Equipment> GetEquipment(string authenticationToken);
				
				/// <summary>
				/// includeDeleted decides whether deleted records are returned among those changed
				/// since lastModified.
				/// </summary>
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Equipment> GetModifiedEquipment(string authenticationToken, bool includeDeleted, System.DateTime lastModified);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Equipment> GetDraftEquipment(string authenticationToken);
		}
}
