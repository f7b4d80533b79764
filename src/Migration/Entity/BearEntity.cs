/*
 * Holds one note record's state as plain get/set properties with no checks or conversions: integer
 * pinned, trashed and archived markers, a unique identifier, the matching dates as unparsed
 * strings and the last editing device.
 */
namespace AlvoLio.Migration.Entity
{
    public class BearEntity
    {
        /// <summary>
        /// These markers are ints rather than bools, so any integer assigned is kept as is; nothing
        /// here maps them to true or false.
        /// </summary>
        private int pinned;
        private int trashed;
        private int archived;
        private string uniqueIdentifier;
        /// <summary>
        /// Dates are strings with no format checked here, so parsing them is left to whoever reads
        /// the properties.
        /// </summary>
        private string trashedDate;
        private string creationDate;
        private string modificationDate;
        private string pinnedDate;
        private string archivedDate;
        private string lastEditingDevice;

        public int Pinned
        {
            get => pinned;
            set => pinned = value;
        }

        public int Trashed
        {
            get => trashed;
            set => trashed = value;
        }

        public int Archived
        {
            get => archived;
            set => archived = value;
        }

        public string UniqueIdentifier
        {
            get => uniqueIdentifier;
            set => uniqueIdentifier = value;
        }

        public string TrashedDate
        {
            get => trashedDate;
            set => trashedDate = value;
        }

        public string CreationDate
        {
            get => creationDate;
            set => creationDate = value;
        }

        public string ModificationDate
        {
            get => modificationDate;
            set => modificationDate = value;
        }

        public string PinnedDate
        {
            get => pinnedDate;
            set => pinnedDate = value;
        }

        public string ArchivedDate
        {
            get => archivedDate;
            set => archivedDate = value;
        }

        public string LastEditingDevice
        {
            get => lastEditingDevice;
            set => lastEditingDevice = value;
        }
    }
}
