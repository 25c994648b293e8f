/*
 * Gives each entity a numeric key and a persisted flag, and carries both through custom
 * serialization under the names "key" and "wasPersisted". A subclass must pass info and context to
 * the protected constructor and call base.GetObjectData from its override, or the two values are
 * lost on a round trip; Tag and RelatedItemsGroup do both.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Entities
{
	[Serializable]
	public abstract class BaseEntity : ISerializable
	{
		public const long KEY_NOT_SET = -1L;
		
		private long key = KEY_NOT_SET;
		private bool wasPersisted;
		
		protected BaseEntity() {}
		
		protected BaseEntity(SerializationInfo info, StreamingContext context)
		{
			ArgumentValidator.ValidateNotNull(info, "info");
			
			key = info.GetInt64("key");
			wasPersisted = info.GetBoolean("wasPersisted");
		}
		
		public long Key
		{
			get { return this.key; }
			set { this.key = value; }
		}
		
		public bool WasPersisted
		{
			get { return this.wasPersisted; }
			set { this.wasPersisted = value; }
		}
		
		public override string ToString()
		{
			return string.Format("Key: {0}, WasPersisted: {1}", this.key, this.WasPersisted);
		}
		
		public bool MemberwiseEqual(BaseEntity entity)
		{
			// Compares only the two base fields, through object.Equals on boxed values; a null
			// entity gives false.
			return entity != null && object.Equals(this.key, entity.key) && object.Equals(this.wasPersisted, entity.wasPersisted);
		}
		
		#region ISerializable Members

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ArgumentValidator.ValidateNotNull(info, "info");
			
			info.AddValue("key", key);
			info.AddValue("wasPersisted", wasPersisted);
		}
		#endregion
	}
}
