namespace AlvoLio.Entity
{
    /// <summary>
    /// Data record for a cloud drive connection. Type takes one of the DRIVE_TYPE_ constants.
    /// </summary>
    public class DriveEntity : SerializableEntity
    {
        private long id;
        private int type;
        private string icon;
        private string name;
        private string url;
        private string account;
        /// <summary>
        /// The password is held as plain text in this record.
        /// </summary>
        private string password;
        private bool enabled;
        /// <summary>
        /// New drives are deletable by default.
        /// </summary>
        private bool deletable = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveEntity"/> class.
        /// </summary>
        public DriveEntity()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveEntity"/> class.
        /// </summary>
        /// <param name="timeStamp">The time stamp.</param>
        public DriveEntity(long timeStamp)
        {
            // The id is the supplied timestamp, so ids created in the same millisecond can
            // collide.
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
        /// Gets or sets the Type.
        /// </summary>
        /// <value>
        /// The Type.
        /// </value>
        public int Type { get => type; set => type = value; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public string Icon { get => icon; set => icon = value; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        public string Url { get => url; set => url = value; }

        /// <summary>
        /// Gets or sets the account.
        /// </summary>
        /// <value>
        /// The account.
        /// </value>
        public string Account { get => account; set => account = value; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get => password; set => password = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DriveEntity"/> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get => enabled; set => enabled = value; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DriveEntity"/> is deletable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deletable; otherwise, <c>false</c>.
        /// </value>
        public bool Deletable { get => deletable; set => deletable = value; }
    }
}
