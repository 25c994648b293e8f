/*
 * Read-only WCF contract for Location records that returns all of them, those changed since a
 * given time, or drafts, and each call can fault with ServerError.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Peldetix.Roughneck.Entities;

namespace Peldetix.Roughneck.WebServices
{
		[ServiceContract]
		public interface ILocationWebService
		{
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Location> GetLocations(string authenticationToken);

				/// <summary>
				/// includeDeleted decides whether deleted locations are returned among those
				/// changed since lastModified.
				/// </summary>
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Location> GetModifiedLocations(string authenticationToken, bool includeDeleted, System.DateTime lastModified);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Location> GetDraftLocations(string authenticationToken);
		}
}
