namespace AlvoLio.Entity
{
    /// <summary>
    /// Data record for an activation code. Its fields are set from outside and carry no validation
    /// here.
    /// </summary>
    public class ActivationCodeEntity : SerializableEntity
    {
        /// <summary>
        /// Code, Devices, CreationDate, Status and LimitedDevice are all default-initialized and
        /// stay unset until assigned.
        /// </summary>
        private string code;
        private string devices;
        private long creationDate;
        private int status;
        private int limitedDevice;

        /// <summary>
        /// Gets or sets the Code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code { get => code; set => code = value; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        public string Devices { get => devices; set => devices = value; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public long CreationDate { get => creationDate; set => creationDate = value; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public int Status { get => status; set => status = value; }

        /// <summary>
        /// Gets or sets the limited device.
        /// </summary>
        /// <value>
        /// The limited device.
        /// </value>
        public int LimitedDevice { get => limitedDevice; set => limitedDevice = value; }
    }
}
