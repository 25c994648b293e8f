/*
 * Wraps a single permissions string and carries it through custom serialization. GetObjectData
 * writes it under the key "Permissions" and the deserializing constructor reads it back under that
 * same key.
 */
using System;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.Boxnet.Entities
{
	[Serializable]
	public class BoxnetFilePermissionsItem : ISerializable
	{
		public BoxnetFilePermissionsItem()
		{
		}

		public BoxnetFilePermissionsItem(SerializationInfo info, StreamingContext context)
		{
			// A missing or unreadable entry is swallowed, leaving Permissions null instead of
			// failing the whole deserialization.
			try
			{
				Permissions = info.GetString("Permissions");				
			}
			catch { }
		}

		public string Permissions
		{
			get; set;
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Permissions", Permissions);
		}
		#endregion
	}
}
