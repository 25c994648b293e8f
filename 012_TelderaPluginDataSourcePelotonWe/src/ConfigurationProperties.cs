using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	/// <summary>
	/// Configuration properties.
	/// </summary>
	[Serializable()]
	public class ConfigurationProperties : ISerializable
	{
		/// <summary>
		/// Creates empty <see cref="ConfigurationProperties"/>.
		/// </summary>
		public ConfigurationProperties()
		{
		}

		/// <summary>
		/// Constructor required by ISerializable
		/// Is used by the serializator to construct a <see cref="ConfigurationProperties"/>
		/// instance from an object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> .</param>
		/// <param name="context">The <see cref="StreamingContext"/> .</param>
		protected ConfigurationProperties(SerializationInfo info, StreamingContext context) : this()
		{
			// Any failure reading the connection parameters is swallowed, so the default instance
			// created by the field initializer is kept.
			try
			{
				this.connectionParameters = (ConnectionParameters)info.GetValue("ConnectionParameters", typeof(ConnectionParameters));
			}
			catch (System.Exception)
			{
			}
			// Only a SerializationException is ignored here, so an older stream without a profile
			// leaves it null, while other errors propagate.
			try
			{
				this.udlProfile = (UdlProfile)info.GetValue("UdlProfile", typeof(UdlProfile));
			}
			catch (System.Runtime.Serialization.SerializationException)
			{
			}
		}

		#region Properties
		/// <summary>
		/// Gets or sets <see cref="ConnectionParameters"/>.
		/// </summary>
		public ConnectionParameters ConnectionParameters
		{
			get
			{
				return connectionParameters;
			}

			set
			{
				// Rejects null so IsValid and Equals can rely on a set value when assigned through
				// this property.
				ArgumentValidator.ValidateNotNull(value, "value");

				connectionParameters = value;
			}
		}

		/// <summary>
		/// Gets or sets the UDL profile.
		/// </summary>
		/// <value>The UDL profile.</value>
		public UdlProfile UdlProfile
		{
			get
			{
				return udlProfile;
			}

			set
			{
				udlProfile = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Required method by ISerializable.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> .</param>
		/// <param name="context">The <see cref="StreamingContext"/> .</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ConnectionParameters", connectionParameters);
			// A null profile is written as is, and the deserializing constructor reads it back as
			// null.
			info.AddValue("UdlProfile", udlProfile);
		}

		/// <summary>
		/// Gets a boolean value indicating if values are valid.
		/// </summary>
		/// <returns>True if valid; false otherwise.</returns>
		public bool IsValid()
		{
			return connectionParameters != null && connectionParameters.IsValid(); 
		}

		/// <summary>
		/// Tests if this instance is equal to obj.
		/// </summary>
		/// <param name="obj">The object to compare with.</param>
		/// <returns><see langword="true"/> when equal; <see langword="false"/> otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj is ConfigurationProperties)
			{
				ConfigurationProperties other = (ConfigurationProperties)obj;
				// Both sides null is not caught here, and the field comparisons below would then
				// throw.
				if (other.ConnectionParameters == null && connectionParameters != null || other.ConnectionParameters != null && connectionParameters == null)
				{
					return false;
				}
				if (other.connectionParameters.LibraryFilename != connectionParameters.LibraryFilename)
				{
					return false;
				}
				if (other.connectionParameters.ConnectionString != connectionParameters.ConnectionString)
				{
					return false;
				}
				if (other.connectionParameters.SqlServer != connectionParameters.SqlServer
					|| other.connectionParameters.SqlServerDatabase != connectionParameters.SqlServerDatabase
					|| other.connectionParameters.TrustedConnection != connectionParameters.TrustedConnection)
				{
					return false;
				}
				if (other.connectionParameters.ConnectionType != connectionParameters.ConnectionType)
				{
					return false;
				}
				if (other.connectionParameters.Filename != connectionParameters.Filename)
				{
					return false;
				}
				if (other.connectionParameters.LibraryPassword != connectionParameters.LibraryPassword)
				{
					return false;
				}
				if (other.connectionParameters.Password != connectionParameters.Password)
				{
					return false;
				}
				if (other.connectionParameters.UdlFilename != connectionParameters.UdlFilename)
				{
					return false;
				}
				if (other.connectionParameters.UdlPassword != connectionParameters.UdlPassword)
				{
					return false;
				}
				if (other.connectionParameters.Username != connectionParameters.Username)
				{
					return false;
				}
				if (other.UdlProfile == null && udlProfile != null || other.UdlProfile != null && udlProfile == null)
				{
					return false;
				}
				// Both profiles are null at this point, because the mismatched case has already
				// returned.
				if (udlProfile == null)
				{
					return true;
				}
				if (other.udlProfile.Description != udlProfile.Description)
				{
					return false;
				}
				if (other.udlProfile.LibraryFieldLink != udlProfile.LibraryFieldLink)
				{
					return false;
				}
				if (other.udlProfile.Name != udlProfile.Name)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the hash code.
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Reference-based hash codes do not follow the value equality above, so equal
			// instances can hash differently in dictionaries and sets.
			return base.GetHashCode();
		}
		#endregion

		#region Fields
		private UdlProfile udlProfile;
		private ConnectionParameters connectionParameters = new ConnectionParameters();
		#endregion
	}
}
