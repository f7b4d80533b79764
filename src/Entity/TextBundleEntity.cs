namespace AlvoLio.Entity
{
    /// <summary>
    /// Bundle metadata for exporting a note together with its folder and category.
    /// </summary>
    public class TextBundleEntity : SerializableEntity
    {
        /// <summary>
        /// Fixed values; these properties have no setters, so deserialization cannot replace them.
        /// </summary>
        private readonly string type = "net.daringfireball.markdown";
        private readonly string creatorIdentifier = "com.alvolio.desktop";
        private readonly string creatorUrl = "alvolio.example";
        /// <summary>
        /// Constant bundle version written with every export.
        /// </summary>
        private readonly int version = 2;
        private NoteEntity noteEntity;
        private FolderEntity folderEntity;
        private CategoryEntity categoryEntity;

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public string Type { get => type; }

        /// <summary>
        /// Gets the creator identifier.
        /// </summary>
        /// <value>
        /// The creator identifier.
        /// </value>
        public string CreatorIdentifier { get => creatorIdentifier; }

        /// <summary>
        /// Gets the creator URL.
        /// </summary>
        /// <value>
        /// The creator URL.
        /// </value>
        public string CreatorUrl { get => creatorUrl; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public int Version { get => version; }

        /// <summary>
        /// Gets or sets the note entity.
        /// </summary>
        /// <value>
        /// The note entity.
        /// </value>
        public NoteEntity NoteEntity { get => noteEntity; set => noteEntity = value; }

        /// <summary>
        /// Gets or sets the folder entity.
        /// </summary>
        /// <value>
        /// The folder entity.
        /// </value>
        public FolderEntity FolderEntity { get => folderEntity; set => folderEntity = value; }

        /// <summary>
        /// Gets or sets the category entity.
        /// </summary>
        /// <value>
        /// The category entity.
        /// </value>
        public CategoryEntity CategoryEntity { get => categoryEntity; set => categoryEntity = value; }
    }
}
