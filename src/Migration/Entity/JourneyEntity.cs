/*
 * Holds one journal entry as plain get/set properties over private fields, shaped for
 * Newtonsoft.Json: four fields carry JsonProperty attributes, so snake_case keys such as
 * preview_text and date_journal are read straight into them, while the other fields are filled
 * through their public properties, whose names Newtonsoft matches to keys without regard to case.
 */
using Newtonsoft.Json;

namespace AlvoLio.Migration.Entity
{
    public class JourneyEntity
    {
        private string id;
        private string text;
        private string address;
        private string label;
        private string folder;
        private string timezone;
        private string type;
        /// <summary>
        /// Photos and Tags are string arrays left null when their keys are absent.
        /// </summary>
        private string[] photos;
        private string[] tags;
        [JsonProperty("preview_text")] private string previewText;
        [JsonProperty("music_artist")] private string musicArtist;
        [JsonProperty("music_title")] private string musicTitle;
        /// <summary>
        /// Mood and Sentiment are bare numbers with no range checked here.
        /// </summary>
        private int mood;
        private long sentiment;
        /// <summary>
        /// Both dates stay raw long values; nothing here converts them to a date or fixes the unit
        /// they count in.
        /// </summary>
        [JsonProperty("date_modified")] private long dateModified;
        [JsonProperty("date_journal")] private long dateJournal;
        /// <summary>
        /// Lon and Lat default to 0 when a key is missing, so a missing position reads the same as
        /// 0,0.
        /// </summary>
        private double lon;
        private double lat;
        /// <summary>
        /// Favourite stays false when its key is absent.
        /// </summary>
        private bool favourite;

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }

        public string Address
        {
            get => address;
            set => address = value;
        }

        public string Label
        {
            get => label;
            set => label = value;
        }

        public string Folder
        {
            get => folder;
            set => folder = value;
        }

        public string Timezone
        {
            get => timezone;
            set => timezone = value;
        }

        public string Type
        {
            get => type;
            set => type = value;
        }

        public string[] Photos
        {
            get => photos;
            set => photos = value;
        }

        public string[] Tags
        {
            get => tags;
            set => tags = value;
        }

        public string PreviewText
        {
            get => previewText;
            set => previewText = value;
        }

        public string MusicArtist
        {
            get => musicArtist;
            set => musicArtist = value;
        }

        public string MusicTitle
        {
            get => musicTitle;
            set => musicTitle = value;
        }

        public int Mood
        {
            get => mood;
            set => mood = value;
        }

        public long Sentiment
        {
            get => sentiment;
            set => sentiment = value;
        }

        public long DateModified
        {
            get => dateModified;
            set => dateModified = value;
        }

        public long DateJournal
        {
            get => dateJournal;
            set => dateJournal = value;
        }

        public double Lon
        {
            get => lon;
            set => lon = value;
        }

        public double Lat
        {
            get => lat;
            set => lat = value;
        }

        public bool Favourite
        {
            get => favourite;
            set => favourite = value;
        }
    }
}
