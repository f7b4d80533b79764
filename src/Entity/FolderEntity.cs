using Newtonsoft.Json;

namespace AlvoLio.Entity
{
    /// <summary>
    /// Data record for a folder, which belongs to a category through CategoryId.
    /// </summary>
    public class FolderEntity : SerializableEntity
    {
        private long id;
        private long categoryId;
        private long ordered;
        private int type;
        private bool pinned;
        /// <summary>
        /// New folders are deletable by default.
        /// </summary>
        private bool deletable = true;
        private string name;
        private string alias;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderEntity"/> class.
        /// </summary>
        public FolderEntity()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderEntity"/> class.
        /// </summary>
        /// <param name="timeStamp">The time stamp.</param>
        public FolderEntity(long timeStamp)
        {
            // The id is the supplied timestamp.
            this.id = timeStamp;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get => id; set => id = value; }

        /// <summary>
        /// Gets or sets the category identifier.
        /// </summary>
        /// <value>
        /// The category identifier.
        /// </value>
        [JsonProperty("Category")]
        public long CategoryId { get => categoryId; set => categoryId = value; }

        /// <summary>
        /// Gets or sets the ordered.
        /// </summary>
        /// <value>
        /// The ordered.
        /// </value>
        public long Ordered { get => ordered; set => ordered = value; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public int Type { get => type; set => type = value; }

        /// <summary>
        /// Gets or sets a value indicating whether [pinned].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pinned]; otherwise, <c>false</c>.
        /// </value>
        public bool Pinned { get => pinned; set => pinned = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="FolderEntity"/> is deletable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deletable; otherwise, <c>false</c>.
        /// </value>
        public bool Deletable { get => deletable; set => deletable = value; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Gets or sets the alias.
        /// </summary>
        /// <value>
        /// The alias.
        /// </value>
        public string Alias { get => alias; set => alias = value; }
    }
}
