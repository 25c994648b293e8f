/*
 * Holds a Box.net account's login, email, ids and storage figures. Deserialize reads them from
 * child elements of an XML node. GetObjectData and the protected constructor round-trip them
 * through .NET serialization, and GetDeepCopy produces a separate instance with the same values.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.Boxnet.Api {
	[Serializable]
	public class User : ISerializable {
		#region Member variables

		private const String LOGIN_SERIALIZATION_KEY = "login";
		private const String EMAIL_SERIALIZATION_KEY = "email";
		private const String ACCESS_ID_SERIALIZATION_KEY = "accessId";
		private const String USER_ID_SERIALIZATION_KEY = "userId";
		private const String SPACE_AMOUNT_SERIALIZATION_KEY = "spaceAmount";
		private const String SPACE_USED_SERIALIZATION_KEY = "spaceUsed";

		private String login;
		private String email;
		private long accessId;
		private long userId;
		private long spaceAmount;
		private long spaceUsed;
		#endregion

		public User() { }

		/// <summary>
		/// Unlike BoxnetFile, there is no per-key try here. All six keys must be present, or
		/// SerializationInfo throws SerializationException and deserialization fails.
		/// </summary>
		protected User(SerializationInfo info, StreamingContext context) {
			this.login = info.GetString(LOGIN_SERIALIZATION_KEY);
			this.email = info.GetString(EMAIL_SERIALIZATION_KEY);
			this.accessId = info.GetInt64(ACCESS_ID_SERIALIZATION_KEY);
			this.userId = info.GetInt64(USER_ID_SERIALIZATION_KEY);
			this.spaceAmount = info.GetInt64(SPACE_AMOUNT_SERIALIZATION_KEY);
			this.spaceUsed = info.GetInt64(SPACE_USED_SERIALIZATION_KEY);
		}

		/// <summary>
		/// Only the login element is required; the other elements are optional. A non-numeric id or
		/// space value makes long.Parse throw, and that exception is not wrapped.
		/// </summary>
		internal static User Deserialize(XmlNode e) {
			User u = new User();
			if (e.SelectSingleNode(LOGIN_SERIALIZATION_KEY) == null)
				throw new BoxnetFormatException("Login not specified");
			// Values come from each child element's InnerText, not from attributes as in
			// BoxnetFile.
			u.Login = e.SelectSingleNode(LOGIN_SERIALIZATION_KEY).InnerText;
			if (e.SelectSingleNode(EMAIL_SERIALIZATION_KEY) != null)
				u.Email = e.SelectSingleNode(EMAIL_SERIALIZATION_KEY).InnerText;
			if (e.SelectSingleNode("access_id") != null)
				u.AccessId = long.Parse(e.SelectSingleNode("access_id").InnerText);
			if (e.SelectSingleNode("user_id") != null)
				u.UserId = long.Parse(e.SelectSingleNode("user_id").InnerText);
			if (e.SelectSingleNode("space_amount") != null)
				u.SpaceAmount = long.Parse(e.SelectSingleNode("space_amount").InnerText);
			if (e.SelectSingleNode("space_used") != null)
				u.SpaceUsed = long.Parse(e.SelectSingleNode("space_used").InnerText);
			return u;
		}

		#region Public properties
		public String Login {
			get { return this.login; }
			set { login = value; }
		}

		public String Email {
			get { return this.email; }
			set { email = value; }
		}

		public long AccessId {
			get { return this.accessId; }
			set { accessId = value; }
		}

		public long UserId {
			get { return this.userId; }
			set { userId = value; }
		}

		public long SpaceAmount {
			get { return this.spaceAmount; }
			set { spaceAmount = value; }
		}

		public long SpaceUsed {
			get { return this.spaceUsed; }
			set { spaceUsed = value; }
		}
		#endregion

		/// <summary>
		/// Copies all six fields. Strings are immutable, so sharing their references keeps the copy
		/// independent. Mixing field and property assignment gives the same result, because the
		/// setters only store the value.
		/// </summary>
		public User GetDeepCopy()
		{
			User copy = new User();
			copy.login = this.login;
			copy.Email = this.email;

			copy.AccessId = this.accessId;
			copy.userId = this.userId;

			copy.SpaceAmount = this.spaceAmount;
			copy.SpaceUsed = this.SpaceUsed;
			return copy;
		}

		/// <summary>
		/// Keys must match the ones the serialization constructor reads, since that constructor
		/// requires every one.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue(LOGIN_SERIALIZATION_KEY, this.login);
			info.AddValue(EMAIL_SERIALIZATION_KEY, this.email);
			info.AddValue(ACCESS_ID_SERIALIZATION_KEY, this.accessId);
			info.AddValue(USER_ID_SERIALIZATION_KEY, this.userId);
			info.AddValue(SPACE_AMOUNT_SERIALIZATION_KEY, this.spaceAmount);
			info.AddValue(SPACE_USED_SERIALIZATION_KEY, this.spaceUsed);
		}
	}
}
