// Stand-in for Microsoft Graph 4.x (its Microsoft.Graph.Core 2.x is not served here, so the
// package does not restore) and the OneDrive service together, with the request builders that
// Drive/Accessor/OneDriveAccessor and Windows/OneDriveWindow call. The drive is a local folder:
// the one named by the environment variable ALVOLIO_ONEDRIVE_FOLDER, else
// AlvoLio.Stubs/OneDrive in the user's local application data; the app folder
// (Special.AppRoot) is Apps/AlvoLio in it. An item's id is its path in the drive ("/" for the
// root), so a renamed item gets a new id. Names are matched without regard to case, as OneDrive
// does. An item's last-modified and creation dates are both its write time. An item not found
// and a name taken throw IOException with the service's error code; other failures are the file
// system's.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// The delegate is never called, so no request carries a token; Microsoft Graph calls it on
        /// each request to add the authorization header.
        /// </summary>
        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
        }
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            string folder = Environment.GetEnvironmentVariable("ALVOLIO_ONEDRIVE_FOLDER");
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlvoLio.Stubs", "OneDrive");
            }
            Directory.CreateDirectory(folder);
            Me = new UserRequestBuilder(new LocalDrive(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)));
        }

        public UserRequestBuilder Me { get; }
    }

    public class UserRequestBuilder
    {
        internal UserRequestBuilder(LocalDrive drive)
        {
            Drive = new DriveRequestBuilder(drive);
        }

        public DriveRequestBuilder Drive { get; }
    }

    public class DriveRequestBuilder
    {
        internal DriveRequestBuilder(LocalDrive drive)
        {
            Items = new DriveItemsCollectionRequestBuilder(drive);
            Root = new DriveItemRequestBuilder(drive, "/");
            Special = new DriveSpecialCollectionRequestBuilder(drive);
        }

        public DriveItemsCollectionRequestBuilder Items { get; }

        public DriveItemRequestBuilder Root { get; }

        public DriveSpecialCollectionRequestBuilder Special { get; }
    }

    public class DriveItemsCollectionRequestBuilder
    {
        private readonly LocalDrive drive;

        internal DriveItemsCollectionRequestBuilder(LocalDrive drive)
        {
            this.drive = drive;
        }

        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(drive, id);
    }

    public class DriveSpecialCollectionRequestBuilder
    {
        private readonly LocalDrive drive;

        internal DriveSpecialCollectionRequestBuilder(LocalDrive drive)
        {
            this.drive = drive;
        }

        /// <summary>
        /// The app folder, made on first use as the service does.
        /// </summary>
        public DriveItemRequestBuilder AppRoot
        {
            get
            {
                Directory.CreateDirectory(drive.Local("/Apps/AlvoLio"));
                return new DriveItemRequestBuilder(drive, drive.Id(drive.Local("/Apps/AlvoLio")));
            }
        }
    }

    public class DriveItemRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(drive, id);

        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(drive, id);

        public DriveItemCreateUploadSessionRequestBuilder CreateUploadSession(DriveItemUploadableProperties item)
        {
            return new DriveItemCreateUploadSessionRequestBuilder(drive, id, item);
        }

        public DriveItemRequest Request()
        {
            return new DriveItemRequest(drive, id);
        }
    }

    public class DriveItemRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        /// <summary>
        /// The count is ignored and nothing is ever retried; the library hands it to its retry
        /// handler, which retries throttled or unavailable responses up to that many times.
        /// </summary>
        public DriveItemRequest WithMaxRetry(int maxRetry)
        {
            return this;
        }

        public Task DeleteAsync()
        {
            // The item and everything under it are removed from disk at once, not moved to the
            // recycle bin as OneDrive does with a deleted item.
            return Task.Run(() => drive.Delete(id));
        }

        public Task<DriveItem> GetAsync()
        {
            return Task.Run(() => drive.Get(id));
        }

        /// <summary>
        /// Renames the item when the patch holds a name.
        /// </summary>
        public Task<DriveItem> UpdateAsync(DriveItem driveItem)
        {
            // Only Name is read from the patch, and any other property it sets is ignored; the
            // service updates those as well.
            return Task.Run(() => drive.Rename(id, driveItem.Name));
        }
    }

    public class DriveItemChildrenCollectionRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemChildrenCollectionRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        /// <summary>
        /// The child of that name, whether it exists yet or not.
        /// </summary>
        public DriveItemRequestBuilder this[string name] => new DriveItemRequestBuilder(drive, drive.Id(drive.Child(drive.Local(id), name)));

        public IDriveItemChildrenCollectionRequest Request()
        {
            return new DriveItemChildrenCollectionRequest(drive, id);
        }
    }

    public interface IDriveItemChildrenCollectionRequest
    {
        IDriveItemChildrenCollectionRequest WithMaxRetry(int maxRetry);

        Task<IDriveItemChildrenCollectionPage> GetAsync();

        Task<DriveItem> AddAsync(DriveItem driveItem);
    }

    public interface IDriveItemChildrenCollectionPage
    {
        IList<DriveItem> CurrentPage { get; }

        IDriveItemChildrenCollectionRequest NextPageRequest { get; }
    }

    internal class DriveItemChildrenCollectionRequest : IDriveItemChildrenCollectionRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemChildrenCollectionRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        /// <summary>
        /// As in DriveItemRequest, the retry count is ignored.
        /// </summary>
        public IDriveItemChildrenCollectionRequest WithMaxRetry(int maxRetry)
        {
            return this;
        }

        public Task<IDriveItemChildrenCollectionPage> GetAsync()
        {
            return Task.Run<IDriveItemChildrenCollectionPage>(() => new DriveItemChildrenCollectionPage(drive.Children(id)));
        }

        /// <summary>
        /// Makes the folder the item names in this one.
        /// </summary>
        public Task<DriveItem> AddAsync(DriveItem driveItem)
        {
            return Task.Run(() =>
            {
                string local = drive.Child(drive.Existing(id), driveItem.Name);
                Directory.CreateDirectory(local);
                return drive.Get(drive.Id(local));
            });
        }
    }

    /// <summary>
    /// All the children in one page: there is no next one.
    /// </summary>
    internal class DriveItemChildrenCollectionPage : IDriveItemChildrenCollectionPage
    {
        internal DriveItemChildrenCollectionPage(IList<DriveItem> currentPage)
        {
            CurrentPage = currentPage;
        }

        public IList<DriveItem> CurrentPage { get; }

        public IDriveItemChildrenCollectionRequest NextPageRequest => null;
    }

    public class DriveItemContentRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemContentRequestBuilder(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public IDriveItemContentRequest Request()
        {
            return new DriveItemContentRequest(drive, id);
        }
    }

    public interface IDriveItemContentRequest
    {
        Task<Stream> GetAsync(CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead);
    }

    internal class DriveItemContentRequest : IDriveItemContentRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;

        internal DriveItemContentRequest(LocalDrive drive, string id)
        {
            this.drive = drive;
            this.id = id;
        }

        public Task<Stream> GetAsync(CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        {
            // The whole file is read into memory before the stream is handed back, whatever
            // completionOption says, and the token only stops a task that has not started yet; the
            // library with ResponseHeadersRead returns once the headers arrive and streams the
            // body.
            return Task.Run<Stream>(() => new MemoryStream(drive.Read(id), false), cancellationToken);
        }
    }

    public class DriveItemCreateUploadSessionRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string id;
        private readonly DriveItemUploadableProperties item;

        internal DriveItemCreateUploadSessionRequestBuilder(LocalDrive drive, string id, DriveItemUploadableProperties item)
        {
            this.drive = drive;
            this.id = id;
            this.item = item;
        }

        public DriveItemCreateUploadSessionRequest Request()
        {
            return new DriveItemCreateUploadSessionRequest(drive, id, item);
        }
    }

    public class DriveItemCreateUploadSessionRequest
    {
        private readonly LocalDrive drive;
        private readonly string id;
        private readonly DriveItemUploadableProperties item;

        internal DriveItemCreateUploadSessionRequest(LocalDrive drive, string id, DriveItemUploadableProperties item)
        {
            this.drive = drive;
            this.id = id;
            this.item = item;
        }

        public Task<UploadSession> PostAsync()
        {
            // No request is made and the session is ready at once, without the upload URL or
            // expiry the service's session has; only the dates are kept from the properties.
            return Task.FromResult(new UploadSession { Drive = drive, Id = id, Dates = item.FileSystemInfo });
        }
    }

    public class DriveItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public long? Size { get; set; }

        public string ETag { get; set; }

        public FileSystemInfo FileSystemInfo { get; set; }

        public Folder Folder { get; set; }
    }

    public class Folder
    {
    }

    public class FileSystemInfo
    {
        public DateTimeOffset? CreatedDateTime { get; set; }

        public DateTimeOffset? LastModifiedDateTime { get; set; }
    }

    public class DriveItemUploadableProperties
    {
        public string Name { get; set; }

        public FileSystemInfo FileSystemInfo { get; set; }
    }

    /// <summary>
    /// The item an upload makes or replaces, and the dates it names.
    /// </summary>
    public class UploadSession
    {
        internal LocalDrive Drive;
        internal string Id;
        internal FileSystemInfo Dates;
    }

    /// <summary>
    /// Sends the whole stream to the session's item in one upload.
    /// </summary>
    public class LargeFileUploadTask<T>
    {
        private readonly UploadSession uploadSession;
        private readonly Stream uploadStream;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = 5 * 1024 * 1024)
        {
            this.uploadSession = uploadSession;
            this.uploadStream = uploadStream;
        }

        public Task UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            // The stream goes in one write and progress is never reported, whatever maxSliceSize
            // and maxTries say; the library sends slices of at most maxSliceSize bytes, reports
            // progress after each and retries a failed slice.
            return Task.Run(() => uploadSession.Drive.Write(uploadSession.Id, uploadStream, uploadSession.Dates));
        }
    }

    internal class LocalDrive
    {
        private readonly string root;

        internal LocalDrive(string root)
        {
            this.root = root;
        }

        /// <summary>
        /// Maps an id ("/" or "/a/b") to the local folder, taking each part that exists in any
        /// case and the given name for the rest.
        /// </summary>
        internal string Local(string id)
        {
            string local = root;
            foreach (string part in id.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                local = Child(local, part);
            }
            return local;
        }

        internal string Child(string local, string name)
        {
            string match = Directory.Exists(local)
                ? Directory.EnumerateFileSystemEntries(local).FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
                : null;
            return match ?? Path.Combine(local, name);
        }

        internal string Id(string local)
        {
            string relative = local.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
            return relative.Length == 0 ? "/" : relative;
        }

        internal List<DriveItem> Children(string id)
        {
            return Directory.EnumerateFileSystemEntries(Existing(id)).Select(entry => Describe(entry)).ToList();
        }

        internal DriveItem Get(string id)
        {
            return Describe(Existing(id));
        }

        internal byte[] Read(string id)
        {
            return File.ReadAllBytes(Existing(id));
        }

        /// <summary>
        /// Makes or replaces the file, with the last-modified date the upload names (now where it
        /// names none).
        /// </summary>
        internal void Write(string id, Stream content, FileSystemInfo dates)
        {
            string local = Local(id);
            using (FileStream stream = File.Create(local))
            {
                content.CopyTo(stream);
            }
            File.SetLastWriteTimeUtc(local, (dates?.LastModifiedDateTime ?? DateTimeOffset.UtcNow).UtcDateTime);
        }

        internal DriveItem Rename(string id, string name)
        {
            string local = Existing(id);
            string target = Child(Path.GetDirectoryName(local), name);
            if (target != local && (File.Exists(target) || Directory.Exists(target)))
            {
                throw new IOException("nameAlreadyExists: " + name);
            }
            target = Path.Combine(Path.GetDirectoryName(local), name);
            if (Directory.Exists(local))
            {
                Directory.Move(local, target);
            }
            else
            {
                File.Move(local, target);
            }
            return Describe(target);
        }

        internal void Delete(string id)
        {
            string local = Existing(id);
            if (Directory.Exists(local))
            {
                Directory.Delete(local, true);
            }
            else
            {
                File.Delete(local);
            }
        }

        internal string Existing(string id)
        {
            string local = Local(id);
            if (!File.Exists(local) && !Directory.Exists(local))
            {
                throw new IOException("itemNotFound: " + id);
            }
            return local;
        }

        private DriveItem Describe(string local)
        {
            DateTime modified = Directory.Exists(local) ? Directory.GetLastWriteTimeUtc(local) : File.GetLastWriteTimeUtc(local);
            DriveItem item = new DriveItem
            {
                Id = Id(local),
                Name = local == root ? "root" : Path.GetFileName(local),
                FileSystemInfo = new FileSystemInfo
                {
                    CreatedDateTime = new DateTimeOffset(modified.Ticks, TimeSpan.Zero),
                    LastModifiedDateTime = new DateTimeOffset(modified.Ticks, TimeSpan.Zero)
                }
            };
            if (Directory.Exists(local))
            {
                item.Folder = new Folder();
                item.Size = Directory.EnumerateFiles(local, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length);
                item.ETag = "\"" + modified.Ticks.ToString("x") + "\"";
            }
            else
            {
                item.Size = new FileInfo(local).Length;
                using (SHA1 sha = SHA1.Create())
                {
                    string hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(local))).Replace("-", string.Empty);
                    item.ETag = "\"" + hash + "," + modified.Ticks.ToString("x") + "\"";
                }
            }
            return item;
        }
    }
}
