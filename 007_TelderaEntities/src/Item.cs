/*
 * Models a serializable item whose identity is its id, source and type, with path, description,
 * person, date, info and an arbitrary serializable payload alongside. Equals and CompareTo use
 * only the identity fields, and the hash uses only id and source. Changing Id, Source or Type
 * through their setters clears the inherited WasPersisted flag; the other setters leave it alone.
 * GetObjectData and the serialization constructor must use the same keys, because GetDeepCopy
 * makes copies by serializing and deserializing.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Entities {
	[Serializable]
	public class Item : BaseEntity, IComparable<Item>, IDeepCopy<Item>, IShallowCopy<Item>, IFieldsEquatable<Item> {
		#region Constants
		private const string ID_SERIALIZATION_KEY = "id";
		private const string SOURCE_SERIALIZATION_KEY = "source";
		private const string TYPE_SERIALIZATION_KEY = "type";
		private const string PATH_SERIALIZATION_KEY = "path";
		private const string DESCRIPTION_SERIALIZATION_KEY = "description";
		private const string PERSON_SERIALIZATION_KEY = "person";
		private const string DATE_SERIALIZATION_KEY = "date";
		private const string INFO_SERIALIZATION_KEY = "info";
		private const string DATA_SERIALIZATION_KEY = "data";
		/// <summary>
		/// Public format pattern used by DateString: abbreviated weekday, day, abbreviated month,
		/// four-digit year and 24-hour time.
		/// </summary>
		public const string DATE_FORMAT = "ddd, dd MMM yyyy HH:mm";
		#endregion
		#region Variables
		/// <summary>
		/// Multiplier applied to the id hash before the source hash is added in GetHashCode.
		/// </summary>
		private const int HASH_PRIME = 3137;
		private string id;
		private string source;
		private ItemType type;
		private string path;
		private string description;
		private string person;
		private DateTime date;
		private string info;
		private ISerializable data;
		#endregion
		#region Constructors
		public Item() {
			// File is the default type; the type-less CreateItem overload also uses it.
			type = ItemType.File;
		}

		/// <summary>
		/// Reads back the keys GetObjectData writes. Type is stored as its enum name and parsed
		/// here, so renaming an ItemType member makes older data unreadable.
		/// </summary>
		public Item(SerializationInfo info, StreamingContext context) : base(info, context) {
			ArgumentValidator.ValidateNotNull(info, INFO_SERIALIZATION_KEY);
			this.info = info.GetString(INFO_SERIALIZATION_KEY);
			date = info.GetDateTime(DATE_SERIALIZATION_KEY);
			description = info.GetString(DESCRIPTION_SERIALIZATION_KEY);
			id = info.GetString(ID_SERIALIZATION_KEY);
			path = info.GetString(PATH_SERIALIZATION_KEY);
			person = info.GetString(PERSON_SERIALIZATION_KEY);
			source = info.GetString(SOURCE_SERIALIZATION_KEY);
			type = (ItemType)Enum.Parse(typeof(ItemType), info.GetString(TYPE_SERIALIZATION_KEY));
			data = (ISerializable)info.GetValue(DATA_SERIALIZATION_KEY, typeof(ISerializable));
		}
		#endregion
		#region Methods
		public static Item CreateItem(string id, string source, string path, string description, string person, DateTime date, string info) {
			return CreateItem(id, source, ItemType.File, path, description, person, date, info);
		}

		/// <summary>
		/// Type is written to the field directly, so the Type setter is skipped, while Id and
		/// Source go through setters that clear WasPersisted.
		/// </summary>
		public static Item CreateItem(string id, string source, ItemType type, string path, string description, string person, DateTime date, string info) {
			Item item = new Item();
			item.Id = id;
			item.Source = source;
			item.type = type;
			item.Path = path;
			item.Description = description;
			item.Person = person;
			item.Date = date;
			item.Info = info;
			return item;
		}
		#endregion
		#region Properties
		public string Id {
			get { return id; }
			set {
				// Setting null always clears the flag, even when id is already null; setting "a"
				// over "a" keeps it.
				if ((value == null) || (!value.Equals(id))) {
					WasPersisted = false;
				}
				id = value;
			}
		}

		public string Source {
			get { return source; }
			set {
				if ((value == null) || (!value.Equals(source))) {
					WasPersisted = false;
				}
				source = value;
			}
		}

		public ItemType Type {
			get { return type; }
			set {
				if (value != type) {
					WasPersisted = false;
				}
				type = value;
			}
		}

		/// <summary>
		/// Path and the setters after it never touch WasPersisted.
		/// </summary>
		public string Path {
			get { return path; }
			set { path = value; }
		}

		public string Description {
			get { return description; }
			set { description = value; }
		}

		public string Person {
			get { return person; }
			set { person = value; }
		}

		public DateTime Date {
			get { return date; }
			set { date = value; }
		}

		public string Info {
			get { return info; }
			set { info = value; }
		}

		public ISerializable Data {
			get { return data; }
			set { data = value; }
		}

		public string DateString {
			get {
				DateTime time = Date;
				// DateTime.MinValue counts as "no date" and gives an empty string; any other value
				// is converted to local time first.
				if (!time.Equals(DateTime.MinValue)) {
					return date.ToLocalTime().ToString(DATE_FORMAT);
				}
				return string.Empty;
			}
		}
		#endregion
		#region Implementations
		/// <summary>
		/// The round trip needs the Data payload to be serializable too.
		/// </summary>
		public Item GetDeepCopy() {
			return SerializationUtility.SerializeAndDeserialize(this);
		}

		public Item GetShallowCopy() {
			// The copy shares the same Data object reference as the original.
			return (Item)MemberwiseClone();
		}

		public bool ArePropertiesEqual(Item entity) {
			// Compares every field except id, the reverse of Equals. The entity must not be null.
			return Equals(person, entity.person) && Equals(path, entity.path) && Equals(date, entity.date) && Equals(description, entity.description) && Equals(info, entity.info) && Equals(source, entity.source) && Equals(type, entity.type) && Equals(data, entity.data);
		}

		public override bool Equals(object obj) {
			Item item = obj as Item;
			// Items that differ only in path, date, data or other non-identity fields are equal.
			return (item != null) && (id == item.id) && (source == item.source) && (type == item.type);
		}

		public override string ToString() {
			return base.ToString() + " {" + string.Format("id {0} source {1} type {2} path {3} description {4} person {5} date {6} info {7} data {8}", id, source, type, path, description, Person, date, info, data);
		}

		public override int GetHashCode() {
			// Type is left out, so equal items still share a hash, but items differing only by
			// type collide. A null id and null source hash to 0.
			return (id == null ? 0 : id.GetHashCode()) * HASH_PRIME + (source == null ? 0 : source.GetHashCode());
		}

		public int CompareTo(Item item) {
			ArgumentValidator.ValidateNotNull(item, "item");
			// Orders by source, then type, then id. A null source or id on this item throws.
			int compareSource = source.CompareTo(item.source);
			int compareType = type.CompareTo(item.type);
			if (compareSource == 0) {
				if (compareType == 0) {
					return id.CompareTo(item.id);
				} else {
					return compareType;
				}
			} else {
				return compareSource;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			ArgumentValidator.ValidateNotNull(info, INFO_SERIALIZATION_KEY);
			base.GetObjectData(info, context);
			info.AddValue(INFO_SERIALIZATION_KEY, this.info);
			info.AddValue(DATE_SERIALIZATION_KEY, date);
			info.AddValue(DESCRIPTION_SERIALIZATION_KEY, description);
			info.AddValue(ID_SERIALIZATION_KEY, id);
			info.AddValue(PATH_SERIALIZATION_KEY, path);
			info.AddValue(PERSON_SERIALIZATION_KEY, person);
			info.AddValue(SOURCE_SERIALIZATION_KEY, source);
			// Type is stored as its name string to match the Enum.Parse in the constructor.
			info.AddValue(TYPE_SERIALIZATION_KEY, type.ToString());
			info.AddValue(DATA_SERIALIZATION_KEY, data);
		}
		#endregion
	}
}
