using Newtonsoft.Json;
using System;

namespace AlvoLio.Entity
{
    /// <summary>
    /// Data record for a note. The JsonIgnore members are kept out of JSON, so the body, styles and
    /// attachments must be stored by other means.
    /// </summary>
    public class NoteEntity : SerializableEntity
    {
        private long id;
        private long folderId;
        private long creationDate;
        private long modificationDate;
        private int type;
        private string styles;
        private string text;
        private string attachments;
        private string editedDevice;
        private string entityTag;
        private bool pinned;
        private bool trashed;
        private bool deleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteEntity"/> class.
        /// </summary>
        public NoteEntity()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteEntity"/> class.
        /// </summary>
        /// <param name="timeStamp">The time stamp.</param>
        public NoteEntity(long timeStamp)
        {
            // A new note starts with its id, creation date and modification date all equal to the
            // given timestamp.
            this.id = timeStamp;
            this.creationDate = timeStamp;
            this.modificationDate = timeStamp;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get => id; set => id = value; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public long CreationDate { get => creationDate; set => creationDate = value; }

        /// <summary>
        /// Gets or sets the modification date.
        /// </summary>
        /// <value>
        /// The modification date.
        /// </value>
        public long ModificationDate { get => modificationDate; set => modificationDate = value; }

        /// <summary>
        /// Gets or sets value indicating whether [pinned].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pinned]; otherwise, <c>false</c>.
        /// </value>
        public bool Pinned { get => pinned; set => pinned = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NoteEntity"/> is trashed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if trashed; otherwise, <c>false</c>.
        /// </value>
        public bool Trashed { get => trashed; set => trashed = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NoteEntity" /> is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Deleted { get => deleted; set => deleted = value; }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [JsonIgnore]
        public string Identifier { get => SerializableEntity.GenerateIdentifier(this.id);  }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [JsonIgnore]
        public int Type { get => type; set => type = value; }

        /// <summary>
        /// Gets or sets the styles.
        /// </summary>
        /// <value>
        /// The styles.
        /// </value>
        [JsonIgnore]
        public string Styles { get => styles; set => styles = value; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [JsonIgnore]
        public string Text { get => text; set => text = value; }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>
        /// The attachments.
        /// </value>
        [JsonIgnore]
        public string Attachments { get => attachments; set => attachments = value; }

        /// <summary>
        /// Gets or sets the edited device.
        /// </summary>
        /// <value>
        /// The edited device.
        /// </value>
        public string EditedDevice { get => editedDevice; set => editedDevice = value; }

        /// <summary>
        /// Gets or sets the entity tag.
        /// </summary>
        /// <value>
        /// The entity tag.
        /// </value>
        [JsonIgnore]
        public string EntityTag { get => entityTag; set => entityTag = value; }

        /// <summary>
        /// Gets or sets the folder identifier.
        /// </summary>
        /// <value>
        /// The folder identifier.
        /// </value>
        public long FolderId { get => folderId; set => folderId = value; }
    }
}
