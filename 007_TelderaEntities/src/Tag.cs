/*
 * Defines a named tag that may or may not be renameable by the user. Equality and hashing ignore
 * the case of the name. Ordering adds the rename flag as a tie breaker. ArePropertiesEqual also
 * checks the inherited key and persisted flag. Deep copies go through serialization, so name and
 * canUserRename are written after the base fields and are read back in the protected constructor.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Entities
{
	[Serializable]
	public class Tag : BaseEntity, IComparable<Tag>, IShallowCopy<Tag>, IDeepCopy<Tag>, IFieldsEquatable<Tag>
	{
		private string name;
		private bool canUserRename;

		public Tag()
		{
		}

		public Tag(string name)
		{
			Name = name;
		}

		public Tag(string name, bool canUserRename)
		{
			Name = name;
			this.canUserRename = canUserRename;
		}

		protected Tag(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			ArgumentValidator.ValidateNotNull(info, "info");

			name = info.GetString("name");
			canUserRename = info.GetBoolean("canUserRename");
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public bool CanUserRename
		{
			get { return this.canUserRename;  }
			set { this.canUserRename = value; }
		}

		public override bool Equals(object obj)
		{
			Tag tagObj = obj as Tag;
			return EqualsTag(tagObj);
		}
		
		private bool EqualsTag(Tag tag)
		{
			// Uses string.Compare with ignoreCase true, so "Work" equals "WORK", and two null
			// names also compare equal.
			return tag != null && string.Compare(this.Name, tag.Name, true) == 0;
		}

		/// <summary>
		/// Hashes the name without regard to case, as Equals compares it.
		/// </summary>
		public override int GetHashCode()
		{
			return CaseInsensitiveStringComparer.Instance.GetHashCode(Name);
		}

		#region IComparable<Tag> Members
		
		public int CompareTo(Tag tag)
		{
			// For "Work" against "work", where only this tag has CanUserRename true, the names tie
			// at 0 and the result becomes 1, so renameable tags sort after fixed ones of the same
			// name.
			int compareResult = string.Compare(this.Name, tag.Name, true);

			if (compareResult == 0 && this.CanUserRename != tag.CanUserRename)
			{
				compareResult = this.CanUserRename ? 1 : -1;
			}

			return compareResult;
		}

		#endregion

		#region IShallowCopy<Tag> Members
		public Tag GetShallowCopy()
		{
			return (Tag) MemberwiseClone();
		}
		#endregion

		#region IDeepCopy<Tag> Members

		public Tag GetDeepCopy()
		{
			return SerializationUtility.SerializeAndDeserialize<Tag>(this);
		}
		#endregion

		public override string ToString()
		{
			return base.ToString() + ", Name: '" + this.Name + "', canUserRename: " + CanUserRename;
		}
			
		#region IFieldsEquatable<Tag> Members

		public bool ArePropertiesEqual(Tag tag)
		{
			// MemberwiseEqual returns false for null, so tag is never dereferenced in the later
			// checks in that case.
			return this.MemberwiseEqual(tag) && this.EqualsTag(tag) && this.CanUserRename == tag.CanUserRename;
		}
		#endregion


		#region ISerializable Members

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ArgumentValidator.ValidateNotNull(info, "info");

			base.GetObjectData(info, context);

			info.AddValue("name", name);
			info.AddValue("canUserRename", canUserRename);
		}
		#endregion
	}
}
