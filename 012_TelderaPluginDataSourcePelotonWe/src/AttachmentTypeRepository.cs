using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Wintellect.PowerCollections;

using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// <summary>
    /// Represents a collection of <see cref="AttachmentType"/> objects
    /// </summary>
    [Serializable]
    public class AttachmentTypeRepository : ISerializable
    {
        /// <summary>
        /// Gets the default library fields.
        /// </summary>
        public static readonly IList<KeyValuePair<string, string>> DefaultLibraryFields;


        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentTypeRepository"/>
        /// class.
        /// </summary>
        public AttachmentTypeRepository() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentTypeRepository"/>
        /// class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate
        /// with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">object is a null reference.</exception>
        protected AttachmentTypeRepository(SerializationInfo info,
                                           StreamingContext context)
            : this()
        {
            // Field initializers have already run, so a map that fails to load stays an empty
            // dictionary rather than null.
            try
            {
                this.tagNameToAttachmentTypeMap =
                    (IDictionary<string, AttachmentType>)info.GetValue(
                        "tagNameToAttachmentTypeMap",
                        typeof(IDictionary<string, AttachmentType>));
            }
            catch (Exception) { }

            try
            {
                this.typeIDToTagNameMap =
                    (IDictionary<string, string>)info.GetValue(
                        "typeIDToTagNameMap",
                        typeof(IDictionary<string, string>));
            }
            catch (Exception) { }

            try
            {
                // If the key is absent, the shared DefaultLibraryFields list is kept.
                this.libraryFields =
                    (IList<KeyValuePair<string, string>>)info.GetValue(
                        "libraryFields",
                        typeof(IList<KeyValuePair<string, string>>));
            }
            catch (SerializationException) { }
        }

        /// <summary>
        /// The defaults are built once and wrapped read-only, so every instance can share the same
        /// list by reference.
        /// </summary>
        static AttachmentTypeRepository()
        {
            List<KeyValuePair<string, string>> libraryFields =
                new List<KeyValuePair<string, string>>();
            libraryFields.Add(new KeyValuePair<string, string>("Comments", "Comments"));
            libraryFields.Add(new KeyValuePair<string, string>("Location", "Location"));
            DefaultLibraryFields = Algorithms.ReadOnly(libraryFields);
        }

        /// <summary>
        /// Gets or sets the library fields of this
        /// <see cref="AttachmentTypeRepository"/>.
        /// </summary>
        /// <value>The library fields of this
        /// <see cref="AttachmentTypeRepository"/>.</value>
        /// <exception cref="ArgumentNullException">object is a null
        /// reference.</exception>
        public IList<KeyValuePair<string, string>> LibraryFields
        {
            get { return this.libraryFields; }
            set
            {
                // A null value throws. The list is copied and wrapped read-only, so the caller
                // cannot change it afterwards.
                ArgumentValidator.ValidateList(value, "value");

                this.libraryFields =
                    Algorithms.ReadOnly(
                        new List<KeyValuePair<string, string>>(value));
            }
        }
        
        /// <summary>
        /// Adds a <see cref="AttachmentType"/> to this
        /// <see cref="AttachmentTypeRepository"/>.
        /// </summary>
        /// <param name="type">The <see cref="AttachmentType"/>
        /// to add.</param>
        /// <returns>The tag name of the added type.</returns>
        /// <exception cref="ArgumentNullException">object is a null reference.</exception>
        public string AddType(AttachmentType type)
        {
            ArgumentValidator.ValidateNotNull(type, "type");
            string tagName;

            // Both maps are written under the same lock, so readers never see one updated without
            // the other.
            lock (this.mutex)
            {
                // The tag name is the type's joined values. If another type with the same text is
                // added later, it replaces this one in the tag map, while this type's ID still
                // maps to that tag name and now resolves to the other type.
                tagName = type.ToString();
                this.tagNameToAttachmentTypeMap[tagName] = type;
                this.typeIDToTagNameMap[type.Id] = tagName;
            }

            return tagName;
        }

        /// <summary>
        /// Gets all of the type's tag's names in this
        /// <see cref="AttachmentTypeRepository"/>.
        /// </summary>
        /// <returns>All of the tag's names in this
        /// <see cref="AttachmentTypeRepository"/>.</returns>
        public IList<string> GetAllTagNames()
        {
            IList<string> tagNames;

            lock (this.mutex)
            {
                // The keys are copied inside the lock so the caller can enumerate them without
                // holding it.
                tagNames = new List<string>(this.tagNameToAttachmentTypeMap.Keys);
            }

            return tagNames;
        }

        /// <summary>
        /// Gets an <see cref="AttachmentType"/> based on the specified
        /// unique tag name.
        /// </summary>
        /// <param name="tagName">A unique tag name of a type.</param>
        /// <returns>An AttachmentType or a null reference if not found.</returns>
        /// <exception cref="ArgumentException"><paramref name="tagName"/> is a
        /// null reference or empty.</exception>
        public AttachmentType GetTypeByTagName(string tagName)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(tagName, "tagName");
            AttachmentType type;
            
            lock (this.mutex)
            {
                type = !this.tagNameToAttachmentTypeMap.ContainsKey(tagName)
                           ? null
                           : this.tagNameToAttachmentTypeMap[tagName];
            }

            return type;
        }

        /// <summary>
        /// Gets the tag name of an <see cref="AttachmentType"/> based on the
        /// specified type unique ID
        /// </summary>
        /// <param name="typeID">A unique attachment type ID</param>
        /// <returns>The tag name of an AttachmentType or a null reference if
        /// not found</returns>
        /// <exception cref="ArgumentException"><paramref name="typeID"/> is a
        /// null reference or empty.</exception>
        public string GetTagNameByTypeID(string typeID)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(typeID, "typeID");
            string tagName;
            
            lock (this.mutex)
            {
                tagName = !this.typeIDToTagNameMap.ContainsKey(typeID)
                              ? null
                              : this.typeIDToTagNameMap[typeID];
            }

            return tagName;
        }

        /// <summary>
        /// Updates a type's unique tag name in this
        /// <see cref="AttachmentTypeRepository"/> with the specified new tag.
        /// </summary>
        /// <param name="oldTagName">The old unique tag name of the type.</param>
        /// <param name="newTagName">The new unique tag name of the type.</param>
        /// <exception cref="ArgumentException"><paramref name="oldTagName"/>
        /// or <paramref name="newTagName"/> is a null reference or empty.</exception>
        public void UpdateTagName(string oldTagName, string newTagName)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(oldTagName, "oldTagName");
            ArgumentValidator.ValidateNotNullAndEmpty(newTagName, "newTagName");
            
            lock (this.mutex)
            {
                // An unknown oldTagName is ignored without any error.
                if (this.tagNameToAttachmentTypeMap.ContainsKey(oldTagName))
                {
                    AttachmentType type =
                        this.tagNameToAttachmentTypeMap[oldTagName];
                    // Removal happens before insertion, so renaming a tag to itself leaves both
                    // maps unchanged. If newTagName already belongs to another type, that type's
                    // entry in the tag map is overwritten, but its ID still maps to newTagName.
                    this.typeIDToTagNameMap.Remove(type.Id);
                    this.tagNameToAttachmentTypeMap.Remove(oldTagName);
                    this.typeIDToTagNameMap[type.Id] = newTagName;
                    this.tagNameToAttachmentTypeMap[newTagName] = type;
                }
            }
        }
        
        #region ISerializable Members

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed
        /// to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate
        /// with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">object is a null reference.</exception>
        public virtual void GetObjectData(SerializationInfo info,
                                          StreamingContext context)
        {
            // The mutex is not serialized; a deserialized repository gets a fresh one from its
            // field initializer.
            info.AddValue("tagNameToAttachmentTypeMap", this.tagNameToAttachmentTypeMap);
            info.AddValue("typeIDToTagNameMap", this.typeIDToTagNameMap);
            info.AddValue("libraryFields", this.libraryFields);
        }

        #endregion

        /// <summary>
        /// AddType and UpdateTagName always write both maps together, keyed by tag name and by type
        /// ID respectively.
        /// </summary>
        private readonly IDictionary<string, AttachmentType> tagNameToAttachmentTypeMap =
            new Dictionary<string, AttachmentType>();
        private readonly IDictionary<string, string> typeIDToTagNameMap =
            new Dictionary<string, string>();
        private IList<KeyValuePair<string, string>> libraryFields =
            AttachmentTypeRepository.DefaultLibraryFields;
        private readonly object mutex = new object();
    }
}
