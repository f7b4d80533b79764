/*
 * Plain data holders for one journal entry and its parts: the entry itself with text, tags,
 * photos, a location and a starred flag, plus separate location, photo, weather and metadata
 * records. Every property is a direct get/set over its backing field with no validation, defaults
 * or conversion, so arrays and nested objects stay null unless assigned. The entry type has no
 * Weather or Metadata member, so those two are not reached through it.
 */
namespace AlvoLio.Migration.Entity
{
    public class DayOneEntity
    {
        private string uuid;
        /// <summary>
        /// CreationDate and TimeZone are separate strings; nothing here parses the date or applies
        /// the zone to it.
        /// </summary>
        private string creationDate;
        private string text;
        private string timeZone;
        /// <summary>
        /// Tags and Photos are arrays that stay null when unset, so readers must check before
        /// iterating.
        /// </summary>
        private string[] tags;
        private Photo[] photos;
        /// <summary>
        /// Location is a reference that stays null when unset, unlike the coordinate doubles inside
        /// it.
        /// </summary>
        private Location location;
        private bool starred;

        public string Uuid
        {
            get => uuid;
            set => uuid = value;
        }

        public string CreationDate
        {
            get => creationDate;
            set => creationDate = value;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }

        public string TimeZone
        {
            get => timeZone;
            set => timeZone = value;
        }

        public string[] Tags
        {
            get => tags;
            set => tags = value;
        }

        public Photo[] Photos
        {
            get => photos;
            set => photos = value;
        }

        public Location Location
        {
            get => location;
            set => location = value;
        }

        public bool Starred
        {
            get => starred;
            set => starred = value;
        }
    }

    /// <summary>
    /// Longitude and Latitude are doubles that default to 0, so a location whose coordinates were
    /// never set reads as 0,0 and cannot be told apart from that point.
    /// </summary>
    public class Location
    {
        private string address;
        private string administrativeArea;
        private string country;
        private string placeName;
        private double longitude;
        private double latitude;

        public string Address
        {
            get => address;
            set => address = value;
        }

        public string AdministrativeArea
        {
            get => administrativeArea;
            set => administrativeArea = value;
        }

        public string Country
        {
            get => country;
            set => country = value;
        }

        public string PlaceName
        {
            get => placeName;
            set => placeName = value;
        }

        public double Longitude
        {
            get => longitude;
            set => longitude = value;
        }

        public double Latitude
        {
            get => latitude;
            set => latitude = value;
        }
    }

    public class Photo
    {
        private float exposureBiasValue;
        /// <summary>
        /// OrderInEntry is a plain int with no range or uniqueness check across the entry's photos.
        /// </summary>
        private int orderInEntry;
        private int width;
        private int height;
        private string identifier;
        /// <summary>
        /// Md5 is only stored as a string; nothing here computes or compares a hash.
        /// </summary>
        private string md5;
        private string type;

        public float ExposureBiasValue
        {
            get => exposureBiasValue;
            set => exposureBiasValue = value;
        }

        public int OrderInEntry
        {
            get => orderInEntry;
            set => orderInEntry = value;
        }

        public int Width
        {
            get => width;
            set => width = value;
        }

        public int Height
        {
            get => height;
            set => height = value;
        }

        public string Identifier
        {
            get => identifier;
            set => identifier = value;
        }

        public string Md5
        {
            get => md5;
            set => md5 = value;
        }

        public string Type
        {
            get => type;
            set => type = value;
        }
    }

    /// <summary>
    /// Readings are kept as floats except WindChillCelsius, an int, which holds only whole numbers;
    /// the text fields are free strings with no fixed set of values checked here.
    /// </summary>
    public class Weather
    {
        private string conditionsDescription;
        private string weatherCode;
        private string weatherServiceName;
        /// <summary>
        /// Units appear only in the property names; no conversion between units happens here.
        /// </summary>
        private float pressureMB;
        private float visibilityKM;
        private float windSpeedKPH;
        private float relativeHumidity;
        private float temperatureCelsius;
        private float windBearing;
        private int windChillCelsius;

        public string ConditionsDescription
        {
            get => conditionsDescription;
            set => conditionsDescription = value;
        }

        public string WeatherCode
        {
            get => weatherCode;
            set => weatherCode = value;
        }

        public string WeatherServiceName
        {
            get => weatherServiceName;
            set => weatherServiceName = value;
        }

        public float PressureMB
        {
            get => pressureMB;
            set => pressureMB = value;
        }

        public float VisibilityKM
        {
            get => visibilityKM;
            set => visibilityKM = value;
        }

        public float WindSpeedKPH
        {
            get => windSpeedKPH;
            set => windSpeedKPH = value;
        }

        public float RelativeHumidity
        {
            get => relativeHumidity;
            set => relativeHumidity = value;
        }

        public float TemperatureCelsius
        {
            get => temperatureCelsius;
            set => temperatureCelsius = value;
        }

        public float WindBearing
        {
            get => windBearing;
            set => windBearing = value;
        }

        public int WindChillCelsius
        {
            get => windChillCelsius;
            set => windChillCelsius = value;
        }
    }

    /// <summary>
    /// Carries a single version string and no other data.
    /// </summary>
    public class Metadata
    {
        private string version;

        public string Version
        {
            get => version;
            set => version = value;
        }
    }
}
