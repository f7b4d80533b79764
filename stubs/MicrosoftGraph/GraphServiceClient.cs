// Stand-in for Microsoft Graph 4.x (its Microsoft.Graph.Core 2.x is not served here, so the
// package does not restore) and the OneDrive service together, with the request builders that
// Drive/Accessor/OneDriveAccessor and Windows/OneDriveWindow call. The drive is a local folder:
// the one named by the environment variable ALVOLIO_ONEDRIVE_FOLDER, else
// AlvoLio.Stubs/OneDrive in the user's local application data; the app folder
// (Special.AppRoot) is Apps/AlvoLio in it. An item's id is its path in the drive ("/" for the
// root), so a renamed item gets a new id. Names are matched without regard to case, as OneDrive
// does. The last-modified date is the file's write time; the creation dates are kept in the file
// .created-dates at the top of the folder, which is not listed. Failures throw IOException with
// the service's error code.
using System;
using System.Collections.Concurrent;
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
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        private readonly Func<HttpRequestMessage, Task> authenticate;

        public DelegateAuthenticationProvider(Func<HttpRequestMessage, Task> authenticate)
        {
            this.authenticate = authenticate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return authenticate(request);
        }
    }

    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
            string folder = Environment.GetEnvironmentVariable("ALVOLIO_ONEDRIVE_FOLDER");
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlvoLio.Stubs", "OneDrive");
            }
            Directory.CreateDirectory(folder);
            Me = new UserRequestBuilder(new LocalDrive(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar)));
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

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
        private readonly LocalDrive drive;

        internal DriveRequestBuilder(LocalDrive drive)
        {
            this.drive = drive;
            Items = new DriveItemsCollectionRequestBuilder(drive);
            Root = new DriveItemRequestBuilder(drive, "/");
            Special = new DriveSpecialCollectionRequestBuilder(drive);
        }

        public DriveItemsCollectionRequestBuilder Items { get; }

        public DriveItemRequestBuilder Root { get; }

        public DriveSpecialCollectionRequestBuilder Special { get; }

        public DriveSearchRequestBuilder Search(string q)
        {
            return new DriveSearchRequestBuilder(drive, q);
        }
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

        public DriveItemRequest WithMaxRetry(int maxRetry)
        {
            return this;
        }

        public Task DeleteAsync()
        {
            return Task.Run(() => drive.Delete(id));
        }

        /// <summary>
        /// A PUT of item metadata is no way to make or change an item: the service refuses it
        /// (folders are made by a POST to the parent's children).
        /// </summary>
        public Task<DriveItem> PutAsync(DriveItem driveItem)
        {
            return Task.FromException<DriveItem>(new IOException("invalidRequest: PUT of an item's metadata"));
        }

        /// <summary>
        /// Renames the item when the patch holds a name.
        /// </summary>
        public Task<DriveItem> UpdateAsync(DriveItem driveItem)
        {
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
            return new DriveItemChildrenCollectionRequest(drive, id, 0);
        }
    }

    public interface IDriveItemChildrenCollectionRequest
    {
        IDriveItemChildrenCollectionRequest WithMaxRetry(int maxRetry);

        Task<IDriveItemChildrenCollectionPage> GetAsync();
    }

    public interface IDriveItemChildrenCollectionPage
    {
        IList<DriveItem> CurrentPage { get; }

        IDriveItemChildrenCollectionRequest NextPageRequest { get; }
    }

    internal class DriveItemChildrenCollectionRequest : IDriveItemChildrenCollectionRequest
    {
        private const int PageSize = 200;
        private readonly LocalDrive drive;
        private readonly string id;
        private readonly int skip;

        internal DriveItemChildrenCollectionRequest(LocalDrive drive, string id, int skip)
        {
            this.drive = drive;
            this.id = id;
            this.skip = skip;
        }

        public IDriveItemChildrenCollectionRequest WithMaxRetry(int maxRetry)
        {
            return this;
        }

        public Task<IDriveItemChildrenCollectionPage> GetAsync()
        {
            return Task.Run<IDriveItemChildrenCollectionPage>(() =>
            {
                List<DriveItem> children = drive.Children(id);
                List<DriveItem> page = children.Skip(skip).Take(PageSize).ToList();
                IDriveItemChildrenCollectionRequest next = skip + page.Count < children.Count ? new DriveItemChildrenCollectionRequest(drive, id, skip + page.Count) : null;
                return new DriveItemChildrenCollectionPage(page, next);
            });
        }
    }

    internal class DriveItemChildrenCollectionPage : IDriveItemChildrenCollectionPage
    {
        internal DriveItemChildrenCollectionPage(IList<DriveItem> currentPage, IDriveItemChildrenCollectionRequest nextPageRequest)
        {
            CurrentPage = currentPage;
            NextPageRequest = nextPageRequest;
        }

        public IList<DriveItem> CurrentPage { get; }

        public IDriveItemChildrenCollectionRequest NextPageRequest { get; }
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
            return Task.Run(() => UploadSessions.Create(drive, id, item));
        }
    }

    public class DriveSearchRequestBuilder
    {
        private readonly LocalDrive drive;
        private readonly string q;

        internal DriveSearchRequestBuilder(LocalDrive drive, string q)
        {
            this.drive = drive;
            this.q = q;
        }

        public DriveSearchRequest Request()
        {
            return new DriveSearchRequest(drive, q);
        }
    }

    public class DriveSearchRequest
    {
        private readonly LocalDrive drive;
        private readonly string q;

        internal DriveSearchRequest(LocalDrive drive, string q)
        {
            this.drive = drive;
            this.q = q;
        }

        public DriveSearchRequest WithMaxRetry(int maxRetry)
        {
            return this;
        }

        public Task<DriveSearchCollectionPage> GetAsync()
        {
            return Task.Run(() => new DriveSearchCollectionPage(drive.Search(q)));
        }
    }

    public class DriveSearchCollectionPage
    {
        internal DriveSearchCollectionPage(IList<DriveItem> currentPage)
        {
            CurrentPage = currentPage;
        }

        public IList<DriveItem> CurrentPage { get; }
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
        public int? ChildCount { get; set; }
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

    public class UploadSession
    {
        public string UploadUrl { get; set; }

        public DateTimeOffset? ExpirationDateTime { get; set; }

        public IEnumerable<string> NextExpectedRanges { get; set; }
    }

    public class UploadResult<T>
    {
        public T ItemResponse { get; set; }

        public bool UploadSucceeded => ItemResponse != null;
    }

    /// <summary>
    /// Sends the stream to the session slice by slice; the session checks that each slice starts
    /// where the last one ended and makes the item when the last byte has come.
    /// </summary>
    public class LargeFileUploadTask<T>
    {
        private readonly UploadSession uploadSession;
        private readonly Stream uploadStream;
        private readonly int maxSliceSize;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = 5 * 1024 * 1024)
        {
            if (maxSliceSize % (320 * 1024) != 0)
            {
                throw new ArgumentException("maxSliceSize must be a multiple of 320 KiB");
            }
            this.uploadSession = uploadSession;
            this.uploadStream = uploadStream;
            this.maxSliceSize = maxSliceSize;
        }

        public Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            return Task.Run(() =>
            {
                long total = uploadStream.Length;
                byte[] buffer = new byte[maxSliceSize];
                DriveItem item = null;
                long offset = 0;
                do
                {
                    int read = 0;
                    int more;
                    while (read < maxSliceSize && (more = uploadStream.Read(buffer, read, maxSliceSize - read)) > 0)
                    {
                        read += more;
                    }
                    item = UploadSessions.Put(uploadSession.UploadUrl, offset, buffer, read, total);
                    offset += read;
                    progress?.Report(offset);
                } while (offset < total);
                return new UploadResult<T> { ItemResponse = (T)(object)item };
            });
        }
    }

    internal static class UploadSessions
    {
        private class Session
        {
            internal LocalDrive Drive;
            internal string Id;
            internal DriveItemUploadableProperties Item;
            internal MemoryStream Content = new MemoryStream();
        }

        private static readonly ConcurrentDictionary<string, Session> sessions = new ConcurrentDictionary<string, Session>();

        internal static UploadSession Create(LocalDrive drive, string id, DriveItemUploadableProperties item)
        {
            string parent = Path.GetDirectoryName(drive.Local(id));
            if (!Directory.Exists(parent))
            {
                throw new IOException("itemNotFound: " + drive.Id(parent));
            }
            string url = "upload:" + Guid.NewGuid().ToString("N");
            sessions[url] = new Session { Drive = drive, Id = id, Item = item };
            return new UploadSession { UploadUrl = url, ExpirationDateTime = DateTimeOffset.Now.AddDays(1), NextExpectedRanges = new[] { "0-" } };
        }

        /// <summary>
        /// Takes one slice; returns the item once the whole length has come, else null.
        /// </summary>
        internal static DriveItem Put(string url, long offset, byte[] buffer, int count, long total)
        {
            if (!sessions.TryGetValue(url, out Session session))
            {
                throw new IOException("itemNotFound: upload session");
            }
            if (session.Content.Length != offset)
            {
                throw new IOException("invalidRange: expected " + session.Content.Length + "-");
            }
            session.Content.Write(buffer, 0, count);
            if (session.Content.Length < total)
            {
                return null;
            }
            sessions.TryRemove(url, out _);
            return session.Drive.Write(session.Id, session.Content.ToArray(), session.Item.FileSystemInfo);
        }
    }

    internal class LocalDrive
    {
        private const string CreatedDates = ".created-dates";
        private static readonly object locker = new object();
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
            string local = Existing(id);
            if (!Directory.Exists(local))
            {
                throw new IOException("invalidRequest: not a folder");
            }
            Dictionary<string, long> created;
            lock (locker)
            {
                created = ReadCreatedDates();
            }
            return Directory.EnumerateFileSystemEntries(local)
                .Where(entry => local != root || Path.GetFileName(entry) != CreatedDates)
                .OrderBy(entry => entry, StringComparer.Ordinal)
                .Select(entry => Describe(entry, created)).ToList();
        }

        internal List<DriveItem> Search(string q)
        {
            Dictionary<string, long> created;
            lock (locker)
            {
                created = ReadCreatedDates();
            }
            return Directory.EnumerateFileSystemEntries(root, "*", SearchOption.AllDirectories)
                .Where(entry => Path.GetFileName(entry) != CreatedDates && Path.GetFileName(entry).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(entry => entry, StringComparer.Ordinal)
                .Select(entry => Describe(entry, created)).ToList();
        }

        internal byte[] Read(string id)
        {
            string local = Existing(id);
            if (!File.Exists(local))
            {
                throw new IOException("invalidRequest: not a file");
            }
            return File.ReadAllBytes(local);
        }

        /// <summary>
        /// Makes or replaces the file, with the dates the upload names (now where it names none).
        /// </summary>
        internal DriveItem Write(string id, byte[] content, FileSystemInfo dates)
        {
            string local = Local(id);
            if (Directory.Exists(local))
            {
                throw new IOException("nameAlreadyExists: a folder has that name");
            }
            DateTimeOffset now = DateTimeOffset.UtcNow;
            lock (locker)
            {
                File.WriteAllBytes(local, content);
                File.SetLastWriteTimeUtc(local, (dates?.LastModifiedDateTime ?? now).UtcDateTime);
                Dictionary<string, long> created = ReadCreatedDates();
                created[Id(local)] = (dates?.CreatedDateTime ?? now).UtcTicks;
                WriteCreatedDates(created);
            }
            return Describe(local);
        }

        internal DriveItem Rename(string id, string name)
        {
            string local = Existing(id);
            if (string.IsNullOrEmpty(name))
            {
                return Describe(local);
            }
            string target = Child(Path.GetDirectoryName(local), name);
            if (target != local && (File.Exists(target) || Directory.Exists(target)))
            {
                throw new IOException("nameAlreadyExists: " + name);
            }
            target = Path.Combine(Path.GetDirectoryName(local), name);
            lock (locker)
            {
                if (Directory.Exists(local))
                {
                    Directory.Move(local, target);
                }
                else
                {
                    File.Move(local, target);
                }
                Dictionary<string, long> created = ReadCreatedDates();
                foreach (string key in created.Keys.Where(key => key == id || key.StartsWith(id + "/")).ToList())
                {
                    created[Id(target) + key.Substring(id.Length)] = created[key];
                    created.Remove(key);
                }
                WriteCreatedDates(created);
            }
            return Describe(target);
        }

        internal void Delete(string id)
        {
            string local = Existing(id);
            if (local == root)
            {
                throw new IOException("accessDenied: the root");
            }
            lock (locker)
            {
                if (Directory.Exists(local))
                {
                    Directory.Delete(local, true);
                }
                else
                {
                    File.Delete(local);
                }
                Dictionary<string, long> created = ReadCreatedDates();
                foreach (string key in created.Keys.Where(key => key == id || key.StartsWith(id + "/")).ToList())
                {
                    created.Remove(key);
                }
                WriteCreatedDates(created);
            }
        }

        private string Existing(string id)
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
            lock (locker)
            {
                return Describe(local, ReadCreatedDates());
            }
        }

        private DriveItem Describe(string local, Dictionary<string, long> created)
        {
            string id = Id(local);
            DateTime modified = Directory.Exists(local) ? Directory.GetLastWriteTimeUtc(local) : File.GetLastWriteTimeUtc(local);
            if (!created.TryGetValue(id, out long createdTicks))
            {
                createdTicks = modified.Ticks;
            }
            DriveItem item = new DriveItem
            {
                Id = id,
                Name = local == root ? "root" : Path.GetFileName(local),
                FileSystemInfo = new FileSystemInfo
                {
                    CreatedDateTime = new DateTimeOffset(createdTicks, TimeSpan.Zero),
                    LastModifiedDateTime = new DateTimeOffset(modified.Ticks, TimeSpan.Zero)
                }
            };
            if (Directory.Exists(local))
            {
                item.Folder = new Folder { ChildCount = Directory.EnumerateFileSystemEntries(local).Count() };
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

        private Dictionary<string, long> ReadCreatedDates()
        {
            Dictionary<string, long> created = new Dictionary<string, long>();
            string file = Path.Combine(root, CreatedDates);
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] parts = line.Split('\t');
                    created[parts[0]] = long.Parse(parts[1]);
                }
            }
            return created;
        }

        private void WriteCreatedDates(Dictionary<string, long> created)
        {
            File.WriteAllLines(Path.Combine(root, CreatedDates), created.Select(entry => entry.Key + "\t" + entry.Value));
        }
    }
}
