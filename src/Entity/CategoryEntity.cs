namespace AlvoLio.Entity
{
    /// <summary>
    /// Data record for a category, which groups folders.
    /// </summary>
    public class CategoryEntity : SerializableEntity
    {
        private long id;
        private long type;
        private long color;
        private long ordered;
        private string name;
        private bool expanded;
        /// <summary>
        /// New categories are deletable by default; clear this for built-in ones.
        /// </summary>
        private bool deletable = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryEntity"/> class.
        /// </summary>
        public CategoryEntity()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryEntity"/> class.
        /// </summary>
        /// <param name="timeStamp">The time stamp.</param>
        public CategoryEntity(long timeStamp)
        {
            // The id is the supplied timestamp, for example from GenerateId, so two categories
            // made in the same millisecond would share an id.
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
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public long Type { get => type; set => type = value; }

        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public long Color { get => color; set => color = value; }

        /// <summary>
        /// Gets or sets the ordered.
        /// </summary>
        /// <value>
        /// The ordered.
        /// </value>
        public long Ordered { get => ordered; set => ordered = value; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CategoryEntity"/> is deletable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deletable; otherwise, <c>false</c>.
        /// </value>
        public bool Deletable { get => deletable; set => deletable = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CategoryEntity"/> is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
        public bool Expanded { get => expanded; set => expanded = value; }
    }
}
