namespace AlvoLio.Entity
{
    /// <summary>
    /// Links a tag to a note by their ids; one record exists per pairing.
    /// </summary>
    public class RelationEntity : SerializableEntity
    {
        /// <summary>
        /// Id, TagId and NoteId are not checked here against existing tags or notes.
        /// </summary>
        private long id;
        private long tagId;
        private long noteId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RelationEntity"/> class.
        /// </summary>
        public RelationEntity()
        {

        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get => id; set => id = value; }

        /// <summary>
        /// Gets or sets the tag identifier.
        /// </summary>
        /// <value>
        /// The tag identifier.
        /// </value>
        public long TagId { get => tagId; set => tagId = value; }

        /// <summary>
        /// Gets or sets the note identifier.
        /// </summary>
        /// <value>
        /// The note identifier.
        /// </value>
        public long NoteId { get => noteId; set => noteId = value; }
    }
}
