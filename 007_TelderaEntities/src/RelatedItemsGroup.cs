/*
 * Defines a group of related items whose name is fixed at construction. Identity, ordering,
 * hashing and field comparison all rest on the name alone. The inherited key and persisted flag
 * travel only through serialization: GetObjectData adds "name" after the base values, and the
 * serialization constructor reads it back after the base constructor restores them.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Entities
{
	[Serializable]
	public class RelatedItemsGroup : BaseEntity, IComparable<RelatedItemsGroup>, IFieldsEquatable<RelatedItemsGroup>, IShallowCopy<RelatedItemsGroup>, IDeepCopy<RelatedItemsGroup>
	{
		private readonly string name;

		public RelatedItemsGroup(string name)
		{
			this.name = name;
		}

		public RelatedItemsGroup(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.name = info.GetString("name");
		}

		public string Name
		{
			get { return this.name; }
		}

		#region ISerializable Members

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("name", this.name);
		}
		#endregion

		public override string ToString()
		{
			return base.ToString() + string.Format(", Name: '{0}'", this.name);
		}


		#region IComparable<RelatedItemsGroup> Members

		/// <summary>
		/// Orders by name with string.CompareTo, which uses the current culture; a null other is
		/// rejected before any comparison.
		/// </summary>
		public int CompareTo(RelatedItemsGroup other)
		{
			ArgumentValidator.ValidateNotNull(other, "other");

			return this.name.CompareTo(other.Name);
		}
		#endregion

		#region IDeepCopy<RelatedItemsGroup> Members

		/// <summary>
		/// Builds a fresh group from the name only, so both this copy and the shallow one start
		/// with Key at KEY_NOT_SET and WasPersisted false.
		/// </summary>
		public RelatedItemsGroup GetDeepCopy()
		{
			return new RelatedItemsGroup(this.name);
		}
		#endregion

		#region IShallowCopy<RelatedItemsGroup> Members

		public RelatedItemsGroup GetShallowCopy()
		{
			return new RelatedItemsGroup(this.name);
		}
		#endregion

		#region IFieldsEquatable<RelatedItemsGroup> Members

		public bool ArePropertiesEqual(RelatedItemsGroup entity)
		{
			ArgumentValidator.ValidateNotNull(entity, "entity");

			return this.name == entity.name;
		}
		#endregion

		public override int GetHashCode()
		{
			return this.name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			RelatedItemsGroup objAsItemFolder = obj as RelatedItemsGroup;

			return objAsItemFolder != null && this.name.Equals(objAsItemFolder.name);
		}
	}
}
