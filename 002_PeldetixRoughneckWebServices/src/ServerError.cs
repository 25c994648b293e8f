/*
 * Fault detail returned to clients, holding a message and an error type.
 */
using System;
using System.Runtime.Serialization;

namespace Peldetix.Roughneck.WebServices
{
		[DataContract]
		public class ServerError
		{
				[DataMember]
				public string Message { get; set; }

				[DataMember]
				public ServerErrorType Type { get; set; }
		}
}
