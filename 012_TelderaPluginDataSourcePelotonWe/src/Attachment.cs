using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents a file attachment record from the WellView database
    /// (Attachment table)
    /// </summary>
    [Serializable]
    public class Attachment : ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        public Attachment() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Attachment"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate
        /// with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        /// <exception cref="ArgumentNullException">object is a null reference.</exception>
        protected Attachment(SerializationInfo info, StreamingContext context)
        {
            // Each field is read in its own try block so that a stream lacking any one key still
            // restores the rest. A missing field keeps its default: null for strings and
            // DateTime.MinValue for dates.
            try
            {
                // The key is lower-case "id" while every other key is PascalCase. It must match
                // the key written in GetObjectData exactly.
                this.ID = info.GetString("id");
            }
            catch (Exception) { }

            try
            {
                this.WellID = info.GetString("WellID");
            }
            catch (Exception) { }

            try
            {
                this.Description = info.GetString("Description");
            }
            catch (Exception) { }

            try
            {
                this.Url = info.GetString("Url");
            }
            catch (Exception) { }

            try
            {
                this.Extension = info.GetString("Extension");
            }
            catch (Exception) { }

            try
            {
                this.DateTime = info.GetDateTime("DateTime");
            }
            catch (Exception) { }

            try
            {
                // Only a SerializationException triggers the fallback. Other failures propagate
                // out of the constructor, unlike the fields above where every exception is
                // swallowed.
                this.TypeValues = 
                    (IList<object>)info.GetValue("TypeValues",
                                                 typeof(IList<object>));
            }
            catch (SerializationException)
            {
                // This catch clause is for opening XML attachment jobs that
                // referenced the old separate Tag and Category values

                try
                {
                    // The fallback builds a two-element list in the order tag, then category. If
                    // either key is absent, the inner catch leaves TypeValues null rather than
                    // holding a partial list.
                    string tag = info.GetString("Tag");
                    string category = info.GetString("Category");
                    this.TypeValues = new List<object>() { tag, category };
                }
                catch (SerializationException) { }
            }

            try
            {
                this.SysModDateTime = info.GetDateTime("SysModDateTime");
            }
            catch (Exception) { }

            try
            {
                this.SysCreateDateTime = info.GetDateTime("SysCreateDateTime");
            }
            catch (Exception) { }

            try
            {
                this.ModUser = info.GetString("ModUser");
            }
            catch (Exception) { }
            
            try
            {
                this.CreateUser = info.GetString("CreateUser");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gets or sets the ID of this attachment.
        /// </summary>
        /// <value>The ID of this attachment.</value>
        public string ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Gets or sets the well ID of this attachment.
        /// </summary>
        /// <value>The well ID of this attachment.</value>
        public string WellID
        {
            get { return this.wellId; }
            set { this.wellId = value; }
        }

        /// <summary>
        /// Gets or sets the description of this attachment.
        /// </summary>
        /// <value>The description of this attachment.</value>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Gets or sets the URL of this attachment.
        /// </summary>
        /// <value>The URL of this attachment.</value>
        public string Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        /// <summary>
        /// Gets or sets the extension of this attachment.
        /// </summary>
        /// <value>The extension of this attachment.</value>
        public string Extension
        {
            get { return this.extension; }
            set { this.extension = value; }
        }

        /// <summary>
        /// Gets or sets the date/time of this attachment.
        /// </summary>
        /// <value>The date/time of this attachment.</value>
        public DateTime DateTime
        {
            get { return this.dateTime; }
            set { this.dateTime = value; }
        }

        /// <summary>
        /// Gets or sets the type values of this attachment.
        /// </summary>
        /// <value>The type values of this attachment.</value>
        public IList<object> TypeValues
        {
            get { return this.typeValues; }
            set { this.typeValues = value; }
        }

        /// <summary>
        /// Gets or sets the last modification date/time of this attachment.
        /// </summary>
        /// <value>The last modification date/time of this attachment.</value>
        public DateTime SysModDateTime
        {
            get { return this.sysModDateTime; }
            set { this.sysModDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the create date/time of this attachment.
        /// </summary>
        /// <value>The create date/time of this attachment.</value>
        public DateTime SysCreateDateTime
        {
            get { return this.sysCreateDateTime; }
            set { this.sysCreateDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the last modification user of this attachment.
        /// </summary>
        /// <value>The last modification user of this attachment.</value>
        public string ModUser
        {
            get { return this.modUser; }
            set { this.modUser = value; }
        }
        
        /// <summary>
        /// Gets or sets the create user of this attachment.
        /// </summary>
        /// <value>The create user of this attachment.</value>
        public string CreateUser
        {
            get { return this.createUser; }
            set { this.createUser = value; }
        }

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
            // These key names must stay identical to those read by the deserializing constructor.
            // A renamed key is not an error on load: because every read is wrapped in a try block,
            // the field simply comes back as its default.
            info.AddValue("id", this.id);
            info.AddValue("WellID", this.wellId);
            info.AddValue("Description", this.description);
            info.AddValue("Url", this.url);
            info.AddValue("Extension", this.extension);
            info.AddValue("DateTime", this.dateTime);
            // Only TypeValues is written and never Tag or Category, so the fallback in the
            // constructor is reached only for streams that carry Tag and Category instead.
            info.AddValue("TypeValues", this.typeValues);
            info.AddValue("SysModDateTime", this.sysModDateTime);
            info.AddValue("SysCreateDateTime", this.sysCreateDateTime);
            info.AddValue("ModUser", this.modUser);
            info.AddValue("CreateUser", this.createUser);
        }


        /// <summary>
        /// Nothing validates these fields, so any string may be null and any date may be
        /// DateTime.MinValue.
        /// </summary>
        private string id;
        private string wellId;
        private string description;
        private string url;
        private string extension;
        private DateTime dateTime;
        private IList<object> typeValues;
        private DateTime sysModDateTime;
        private DateTime sysCreateDateTime;
        private string modUser;
        private string createUser;
    }
}
