/*
 * A serializable settings holder for the Box.net plugin that stores only the auth token, through
 * custom ISerializable members.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
	[Serializable]
	public class BoxnetConfigurationProperties : ISerializable
	{
		public BoxnetConfigurationProperties()
		{
		}

		/// <summary>
		/// Reads the value written by GetObjectData, so both must use the same "authToken" key, or
		/// GetValue throws.
		/// </summary>
		protected BoxnetConfigurationProperties(SerializationInfo info, StreamingContext context)
			: this()
		{
			this.authToken = (AuthToken) info.GetValue("authToken", typeof (AuthToken));
		}

		public AuthToken AuthToken
		{
			get { return SerializationUtility.SerializeAndDeserialize(this.authToken); }
			set { this.authToken = SerializationUtility.SerializeAndDeserialize(value); }
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("authToken", this.authToken);
		}

		/// <summary>
		/// Stays null until a token is set, and the plugin's Configured check treats null as not
		/// authenticated.
		/// </summary>
		private AuthToken authToken = null;
	}
}
