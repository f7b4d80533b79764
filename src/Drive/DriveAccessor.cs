/*
 * Defines the contract a storage backend implements to browse, transfer and manage files, and the
 * item type those operations pass around. DriveAccessor<T> is abstract: each backend supplies
 * Initialize and the file operations. It also supplies a synchronized-folder group for uploading
 * with a CustomProperty, listing and emptying. DriveFileItem<T> carries the shared metadata, a
 * Parent link for walking up the tree, and the backend's own object of type T in Resource, so an
 * item returned by one call can be passed back into another.
 */
using System;
using System.Collections.Generic;

namespace AlvoLio.Drive
{
    public abstract class DriveAccessor<T>
    {
        /// <summary>
        /// Readonly and protected: subclasses can read this limit, alongside initializationTime,
        /// but cannot reassign it after construction.
        /// </summary>
        protected readonly long expirationTime = 3000000; // 50 * 60 * 1000
        protected long initializationTime;
        #region Method Region
        public abstract void Initialize();
        public abstract void CreateFile(DriveFileItem<T> item, string mimeType, string path);
        public abstract void CreateFolder(DriveFileItem<T> item, string name);
        public abstract List<DriveFileItem<T>> ListRoot();
        public abstract List<DriveFileItem<T>> List(DriveFileItem<T> item);
        public abstract bool Exists(DriveFileItem<T> item);
        public abstract void Download(DriveFileItem<T> item, string destination);
        public abstract void Replace(DriveFileItem<T> item, string path);
        public abstract void Delete(DriveFileItem<T> item);
        public abstract void Rename(DriveFileItem<T> item, string name);
        public abstract void UploadToSynchronizedFolder(string path, CustomProperty property, string mimeType);
        public abstract List<DriveFileItem<T>> ListSynchronizedFolder();
        public abstract void EmptySynchronizedFolder();
        public abstract void Clean();
        #endregion Method Region
    }
    /// <summary>
    /// A plain mutable holder with no validation in any setter, so any field may be null or zero
    /// until a backend fills it.
    /// </summary>
    public class DriveFileItem<T>
    {
		private string name;
		private string mimeType;
		private string url;
		private string entityTag;
		private long length;
		private long creationDate;
		private long modificationDate;
		private bool isDirectory;
		private DriveFileItem<T> parent;
		private CustomProperty customProperty;
		/// <summary>
		/// Typed by the accessor's T, so each backend keeps its native resource here without
		/// casting.
		/// </summary>
		private T resource;
		#region Property Region
		public string Name
        {
            get { return name; }
            set { name = value; }
        }  
        public string MimeType
        {
            get { return mimeType; }
            set { mimeType = value; }
        } 
        public string Url
        {
            get { return url; }
            set { url = value; }
        } 
        public string EntityTag
        {
            get { return entityTag; }
            set { entityTag = value; }
        } 
        public long Length
        {
            get { return length; }
            set { length = value; }
        }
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
		public bool IsDirectory
        {
            get { return isDirectory; }
            set { isDirectory = value; }
        }
        public DriveFileItem<T> Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        public CustomProperty CustomProperty
        {
            get { return customProperty; }
            set { customProperty = value; }
        } 
        public T Resource
        {
            get { return resource; }
            set { resource = value; }
        }
        #endregion Property Region
        #region DateTime Property Region
        /// <summary>
        /// Converts the Unix-millisecond CreationDate to local time. Zero or negative, for example
        /// an unset value, gives DateTime.Now instead of the epoch.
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
        /// <summary>
        /// Recomputed from Length on every read by FileHelper.FormatSize; nothing is cached.
        /// </summary>
        public string Size
        {
            get
            {
                return Helper.FileHelper.FormatSize(length);
            }
        }
        #endregion DateTime Property Region
    }
}
