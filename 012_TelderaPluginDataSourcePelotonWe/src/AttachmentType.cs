using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using Wintellect.PowerCollections;

using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// <summary>
    /// Represents the type (tags and categories) of WellView attachment where
    /// each tag and category is determined by the user's WellView formats
    /// </summary>
    [Serializable]
    public class AttachmentType : IComparable<AttachmentType>, ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentType"/> class.
        /// </summary>
        /// <param name="id">The unique ID of the type.</param>
        /// <param name="values">The values.</param>
        /// <exception cref="ArgumentNullException"><paramref name="values"/>
        /// is a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="id"/> is a null
        /// reference or empty, or the count of <paramref name="values"/> is
        /// less than 1.</exception>
        public AttachmentType(string id, IEnumerable<object> values)
        {
            // At least one value is required. ToString reads values[0] unconditionally.
            ArgumentValidator.ValidateNotNullAndEmpty(id, "id");
            ArgumentValidator.ValidateRangeInclusive(
                ArgumentValidator.ValidateList(values, "values"), 1, int.MaxValue, "values.Count");

            // Create read-only versions of the specified enumerable collections    
            this.id = id;
            // The values are copied and wrapped read-only, so later changes to the caller's
            // collection do not reach this type, and Values cannot be modified by callers.
            this.values = Algorithms.ReadOnly(
                new List<object>(values));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentType"/>
        /// class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate
        /// with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">object is a null reference.</exception>
        protected AttachmentType(SerializationInfo info, StreamingContext context)
        {
            // Deserialization bypasses the checks in the public constructor, so a missing id
            // leaves Id null.
            try
            {
                this.id = info.GetString("id");
            }
            catch (Exception) { }

            try
            {
                this.values = (IList<object>)info.GetValue(
                                  "values", typeof(IList<object>));
            }
            catch (SerializationException)
            {
                // This catch clause is for opening XML attachment jobs that
                // referenced the old Tag and Category values

                string tag = info.GetString("tag");
                // Unlike in Attachment, these keys are lower-case "tag" and "category", and they
                // are not wrapped in a try block. If either is missing, deserialization of the
                // whole object fails.
                string category = info.GetString("category");
                this.values = new List<object>() { tag, category };
            }
        }

        /// <summary>
        /// Gets the unique ID of this <see cref="AttachmentType"/>.
        /// </summary>
        /// <value>The unique ID of this <see cref="AttachmentType"/>.</value>
        public string Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets the values of this <see cref="AttachmentType"/>.
        /// </summary>
        /// <value>The values of this <see cref="AttachmentType"/>.</value>
        public IList<object> Values
        {
            get { return this.values; }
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
            info.AddValue("id", this.id);
            info.AddValue("values", this.values);
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Returns a string which represents this object
        /// </summary>
        /// <returns>A string which represents this object</returns>
        public override string ToString()
        {
            // The values are joined by single spaces; for example, {"Casing", "Log"} gives "Casing
            // Log". A null first value throws, and a null later value adds only the separator. The
            // repository uses this string as the tag name, so two types with the same joined text
            // collide.
            StringBuilder bldr = new StringBuilder(this.values[0].ToString());

            for (int i = 1; i < this.values.Count; ++i)
            {
                bldr.Append(' ');
                bldr.Append(this.values[i]);
            }

            return bldr.ToString();    
        }

        #endregion

        #region IComparable<AttachmentType> Members

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A 32-bit signed integer that indicates the relative
        /// order of the objects being compared.</returns>
        public int CompareTo(AttachmentType other)
        {
            // The comparison is a case-insensitive, current-culture compare of the joined strings,
            // so the order can differ between cultures. A null other throws.
            return string.Compare(
                this.ToString(), other.ToString(), true, CultureInfo.CurrentCulture);
        }

        #endregion

        private readonly string id;
        private readonly IList<object> values;
    }
}
