/*
 * Holds two Unix-millisecond timestamps for a synchronized item and shows them as local DateTime
 * values; a zero timestamp marks a value as unset.
 */
using System;

namespace AlvoLio.Drive
{
    public class CustomProperty
    {
        private long creationDate;
        private long modificationDate;
        #region Constructor Region
        public CustomProperty() { }
        #endregion Constructor Region
        #region Property Region
        public long CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }
        public long ModificationDate
        {
            get { return modificationDate; }
            set { modificationDate = value; }
        }
        #endregion Property Region
        #region Method Region
        /// <summary>
        /// Only ModificationDate decides emptiness, so an object with just CreationDate set still
        /// counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return ModificationDate == 0;
        }
        #endregion Method Region
        #region DateTime Property Region
        /// <summary>
        /// Zero or negative values return the current time rather than the epoch. A value above
        /// DateTimeOffset's range makes FromUnixTimeMilliseconds throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime CreationDateTime
        {
            get
            {
                if (creationDate > 0)
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(creationDate).LocalDateTime;
                }
                return DateTime.Now;
            }
        }
        public DateTime ModificationDateTime
        {
            get
            {
                if (modificationDate > 0)
                {
                    return DateTimeOffset.FromUnixTimeMilliseconds(modificationDate).LocalDateTime;
                }
                return DateTime.Now;
            }
        }
        #endregion DateTime Property Region
    }
}
