/*
 * Holds one note's id, its creation and last-modified dates as unparsed strings, and its content,
 * each through a plain get/set property with no checks, defaults or conversion, so unset values
 * stay null.
 */
namespace AlvoLio.Migration.Entity
{
    public class SimplenoteEntity
    {
        private string id;
        private string creationDate;
        private string lastModified;
        private string content;

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string CreationDate
        {
            get => creationDate;
            set => creationDate = value;
        }

        public string LastModified
        {
            get => lastModified;
            set => lastModified = value;
        }

        public string Content
        {
            get => content;
            set => content = value;
        }
    }
}
