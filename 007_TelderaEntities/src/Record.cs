/*
 * Base for keyed records whose identity is Key alone: IsPersisted, Equals and GetHashCode all read
 * only Key, and KEY_NOT_SET (-1) marks a record that has no key yet.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Entities
{
	[Serializable]
	public abstract class Record : ISerializable
	{
		public static long KEY_NOT_SET = -1;

		private long key;

		protected Record()
		{
			Key = KEY_NOT_SET;
		}

		protected Record(SerializationInfo info, StreamingContext context) : this()
		{
			ArgumentValidator.ValidateNotNull(info, "info");
		}

		#region ISerializable Members

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ArgumentValidator.ValidateNotNull(info, "info");
		}

		#endregion

		public long Key
		{
			get { return this.key; }
			set { this.key = value; }
		}

		public virtual string[] SearchableFields
		{
			// Empty by default, and a new array is built on every read.
			get { return new string[0]; }
		}

		public bool IsPersisted
		{
			get { return !Key.Equals(KEY_NOT_SET); }
		}

		public override bool Equals(object obj)
		{
			// Any two Records with the same Key count as equal, even when they are different
			// subclasses.
			return obj is Record && Key == (obj as Record).Key;
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}
	}
}
