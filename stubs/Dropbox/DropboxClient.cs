// Stand-in for the Dropbox.Api package (not served here) and the Dropbox service together, with
// the members Drive/Accessor/DropboxAccessor calls. The app folder is a local folder: the one
// named by the environment variable ALVOLIO_DROPBOX_FOLDER, else AlvoLio.Stubs/Dropbox in the
// user's local application data. Paths are matched without regard to case, as Dropbox does;
// ClientModified is kept as the file's write time (UTC, whole seconds), and ContentHash and Rev
// are computed from the content. Failures throw IOException with Dropbox's error tag.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public int MaxRetriesOnError { get; set; }

        public HttpClient HttpClient { get; set; }
    }

    public class DropboxClient : IDisposable
    {
        public DropboxClient(string oauth2AccessToken, DropboxClientConfig config)
        {
            string folder = Environment.GetEnvironmentVariable("ALVOLIO_DROPBOX_FOLDER");
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlvoLio.Stubs", "Dropbox");
            }
            Directory.CreateDirectory(folder);
            Files = new FilesUserRoutes(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar));
        }

        public FilesUserRoutes Files { get; }

        public void Dispose()
        {
        }
    }
}

namespace Dropbox.Api.Stone
{
    public interface IDownloadResponse<TResponse> : IDisposable
    {
        TResponse Response { get; }

        Task<Stream> GetContentAsStreamAsync();
    }
}

namespace Dropbox.Api.FileProperties
{
    // DropboxAccessor imports this namespace without using a type of it.
    internal static class NamespaceHolder
    {
    }
}

namespace Dropbox.Api.Files
{
    public abstract class Metadata
    {
        public string Name { get; internal set; }

        public string PathLower { get; internal set; }

        public string PathDisplay { get; internal set; }

        public bool IsFile => this is FileMetadata;

        public bool IsFolder => this is FolderMetadata;
    }

    public class FileMetadata : Metadata
    {
        public string Rev { get; internal set; }

        public ulong Size { get; internal set; }

        public string ContentHash { get; internal set; }

        public DateTime ClientModified { get; internal set; }
    }

    public class FolderMetadata : Metadata
    {
    }

    public class WriteMode
    {
        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite();
        }
    }

    public class CreateFolderArg
    {
        public CreateFolderArg(string path, bool autorename = false)
        {
            Path = path;
            Autorename = autorename;
        }

        public string Path { get; }

        public bool Autorename { get; }
    }

    public class CreateFolderResult
    {
        public FolderMetadata Metadata { get; internal set; }
    }

    public class DeleteArg
    {
        public DeleteArg(string path, string parentRev = null)
        {
            Path = path;
            ParentRev = parentRev;
        }

        public string Path { get; }

        public string ParentRev { get; }
    }

    public class DeleteResult
    {
        public Metadata Metadata { get; internal set; }
    }

    public class DownloadArg
    {
        public DownloadArg(string path, string rev = null)
        {
            Path = path;
            Rev = rev;
        }

        public string Path { get; }

        public string Rev { get; }
    }

    public class GetMetadataArg
    {
        public GetMetadataArg(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class ListFolderArg
    {
        public ListFolderArg(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false, bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true)
        {
            Path = path;
            Recursive = recursive;
        }

        public string Path { get; }

        public bool Recursive { get; }
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; internal set; }

        public string Cursor { get; internal set; }

        public bool HasMore { get; internal set; }
    }

    public class RelocationArg
    {
        public RelocationArg(string fromPath, string toPath, bool allowSharedFolder = false, bool autorename = false, bool allowOwnershipTransfer = false)
        {
            FromPath = fromPath;
            ToPath = toPath;
        }

        public string FromPath { get; }

        public string ToPath { get; }
    }

    public class RelocationResult
    {
        public Metadata Metadata { get; internal set; }
    }

    public class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
        {
            Path = path;
            Mode = mode;
            ClientModified = clientModified;
        }

        public string Path { get; }

        public WriteMode Mode { get; }

        public DateTime? ClientModified { get; }
    }

    public class UploadArg : CommitInfo
    {
        public UploadArg(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
            : base(path, mode, autorename, clientModified, mute)
        {
        }
    }

    public class UploadSessionStartArg
    {
    }

    public class UploadSessionStartResult
    {
        public string SessionId { get; internal set; }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        public string SessionId { get; }

        public ulong Offset { get; }
    }

    public class UploadSessionAppendArg
    {
        public UploadSessionAppendArg(UploadSessionCursor cursor)
        {
            Cursor = cursor;
        }

        public UploadSessionCursor Cursor { get; }
    }

    public class UploadSessionFinishArg
    {
        public UploadSessionFinishArg(UploadSessionCursor cursor, CommitInfo commit)
        {
            Cursor = cursor;
            Commit = commit;
        }

        public UploadSessionCursor Cursor { get; }

        public CommitInfo Commit { get; }
    }

    public class FilesUserRoutes
    {
        private const int PageSize = 2000;
        private const int BlockSize = 4 * 1024 * 1024;
        private static readonly ConcurrentDictionary<string, MemoryStream> sessions = new ConcurrentDictionary<string, MemoryStream>();
        private readonly string root;

        internal FilesUserRoutes(string root)
        {
            this.root = root;
        }

        public Task<UploadSessionStartResult> UploadSessionStartAsync(UploadSessionStartArg arg, Stream body)
        {
            return Task.Run(() =>
            {
                MemoryStream buffer = new MemoryStream();
                body.CopyTo(buffer);
                string id = Guid.NewGuid().ToString("N");
                sessions[id] = buffer;
                return new UploadSessionStartResult { SessionId = id };
            });
        }

        public Task UploadSessionAppendV2Async(UploadSessionAppendArg arg, Stream body)
        {
            return Task.Run(() => Append(arg.Cursor, body));
        }

        public Task<FileMetadata> UploadSessionFinishAsync(UploadSessionFinishArg arg, Stream body)
        {
            return Task.Run(() =>
            {
                MemoryStream buffer = Append(arg.Cursor, body);
                sessions.TryRemove(arg.Cursor.SessionId, out _);
                buffer.Position = 0;
                return Write(arg.Commit, buffer);
            });
        }

        public Task<FileMetadata> UploadAsync(UploadArg arg, Stream body)
        {
            return Task.Run(() => Write(arg, body));
        }

        public Task<Stone.IDownloadResponse<FileMetadata>> DownloadAsync(DownloadArg arg)
        {
            return Task.Run(() =>
            {
                FileMetadata file = Find(arg.Path) as FileMetadata ?? throw new IOException("path/not_file/");
                if (arg.Rev != null && arg.Rev != file.Rev)
                {
                    throw new IOException("path/not_found/");
                }
                return (Stone.IDownloadResponse<FileMetadata>)new DownloadResponse(file, File.ReadAllBytes(Local(arg.Path)));
            });
        }

        public Task<Metadata> GetMetadataAsync(GetMetadataArg arg)
        {
            return Task.Run(() => Find(arg.Path));
        }

        public Task<ListFolderResult> ListFolderAsync(ListFolderArg arg)
        {
            return Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(arg.Path) && !(Find(arg.Path) is FolderMetadata))
                {
                    throw new IOException("path/not_folder/");
                }
                return Page(arg.Path, arg.Recursive, 0);
            });
        }

        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            return Task.Run(() =>
            {
                string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(cursor)).Split('\n');
                return Page(parts[0], bool.Parse(parts[1]), int.Parse(parts[2]));
            });
        }

        public Task<DeleteResult> DeleteV2Async(string path)
        {
            return DeleteV2Async(new DeleteArg(path));
        }

        public Task<DeleteResult> DeleteV2Async(DeleteArg arg)
        {
            return Task.Run(() =>
            {
                Metadata metadata = Find(arg.Path);
                if (arg.ParentRev != null && !(metadata is FileMetadata file && file.Rev == arg.ParentRev))
                {
                    throw new IOException("path_lookup/not_found/");
                }
                string local = Local(arg.Path);
                if (metadata.IsFolder)
                {
                    Directory.Delete(local, true);
                }
                else
                {
                    File.Delete(local);
                }
                return new DeleteResult { Metadata = metadata };
            });
        }

        public Task<CreateFolderResult> CreateFolderV2Async(CreateFolderArg arg)
        {
            return Task.Run(() =>
            {
                string local = Local(arg.Path);
                if (Directory.Exists(local) || File.Exists(local))
                {
                    throw new IOException("path/conflict/folder/");
                }
                Directory.CreateDirectory(local);
                return new CreateFolderResult { Metadata = (FolderMetadata)Find(arg.Path) };
            });
        }

        public Task<RelocationResult> MoveV2Async(RelocationArg arg)
        {
            return Task.Run(() =>
            {
                Metadata metadata = Find(arg.FromPath);
                string from = Local(arg.FromPath);
                string to = Local(arg.ToPath);
                if (!string.Equals(from, to, StringComparison.OrdinalIgnoreCase) && (Directory.Exists(to) || File.Exists(to)))
                {
                    throw new IOException("to/conflict/");
                }
                if (!Directory.Exists(Path.GetDirectoryName(to)))
                {
                    throw new IOException("to/not_found/");
                }
                if (metadata.IsFolder)
                {
                    Directory.Move(from, to);
                }
                else
                {
                    File.Move(from, to);
                }
                return new RelocationResult { Metadata = Find(arg.ToPath) };
            });
        }

        private static MemoryStream Append(UploadSessionCursor cursor, Stream body)
        {
            if (!sessions.TryGetValue(cursor.SessionId, out MemoryStream buffer))
            {
                throw new IOException("lookup_failed/not_found/");
            }
            if ((ulong)buffer.Length != cursor.Offset)
            {
                throw new IOException("lookup_failed/incorrect_offset/");
            }
            body.CopyTo(buffer);
            return buffer;
        }

        /// <summary>
        /// Writes the content as the commit says: parent folders are made as needed, a folder in
        /// the way is a conflict, and the client's date becomes the file's write time.
        /// </summary>
        private FileMetadata Write(CommitInfo commit, Stream body)
        {
            string local = Local(commit.Path);
            if (Directory.Exists(local))
            {
                throw new IOException("path/conflict/folder/");
            }
            if (File.Exists(local) && !(commit.Mode is WriteMode.Overwrite))
            {
                throw new IOException("path/conflict/file/");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (FileStream stream = File.Create(local))
            {
                body.CopyTo(stream);
            }
            DateTime modified = (commit.ClientModified ?? DateTime.UtcNow).ToUniversalTime();
            File.SetLastWriteTimeUtc(local, new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc));
            return (FileMetadata)Find(commit.Path);
        }

        private ListFolderResult Page(string path, bool recursive, int offset)
        {
            string local = Local(path);
            List<string> all = Directory.EnumerateFileSystemEntries(local, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .OrderBy(entry => entry, StringComparer.Ordinal).ToList();
            List<Metadata> entries = all.Skip(offset).Take(PageSize).Select(entry => Describe(entry)).ToList();
            bool hasMore = offset + entries.Count < all.Count;
            string cursor = Convert.ToBase64String(Encoding.UTF8.GetBytes(path + "\n" + recursive + "\n" + (offset + entries.Count)));
            return new ListFolderResult { Entries = entries, HasMore = hasMore, Cursor = cursor };
        }

        private Metadata Find(string path)
        {
            string local = Local(path);
            if (!File.Exists(local) && !Directory.Exists(local))
            {
                throw new IOException("path/not_found/");
            }
            return Describe(local);
        }

        private Metadata Describe(string local)
        {
            string display = local.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
            if (Directory.Exists(local))
            {
                return new FolderMetadata { Name = Path.GetFileName(local), PathDisplay = display, PathLower = display.ToLowerInvariant() };
            }
            string hash = ContentHash(local);
            DateTime modified = File.GetLastWriteTimeUtc(local);
            return new FileMetadata
            {
                Name = Path.GetFileName(local),
                PathDisplay = display,
                PathLower = display.ToLowerInvariant(),
                Size = (ulong)new FileInfo(local).Length,
                ContentHash = hash,
                Rev = hash.Substring(0, 16),
                ClientModified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc)
            };
        }

        /// <summary>
        /// Maps a Dropbox path ("" or "/a/b") to the local folder, taking each part that exists
        /// in any case and the given name for the rest.
        /// </summary>
        private string Local(string path)
        {
            string local = root;
            foreach (string part in (path ?? string.Empty).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string match = Directory.Exists(local)
                    ? Directory.EnumerateFileSystemEntries(local).FirstOrDefault(entry => string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                local = match ?? Path.Combine(local, part);
            }
            return local;
        }

        /// <summary>
        /// Dropbox's content hash: SHA-256 of the SHA-256 of each 4 MiB block, in hex.
        /// </summary>
        private static string ContentHash(string local)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(local))
            using (MemoryStream blocks = new MemoryStream())
            {
                byte[] buffer = new byte[BlockSize];
                int read;
                while ((read = stream.Read(buffer, 0, BlockSize)) > 0)
                {
                    while (read < BlockSize)
                    {
                        int more = stream.Read(buffer, read, BlockSize - read);
                        if (more <= 0)
                        {
                            break;
                        }
                        read += more;
                    }
                    byte[] block = sha.ComputeHash(buffer, 0, read);
                    blocks.Write(block, 0, block.Length);
                }
                return BitConverter.ToString(sha.ComputeHash(blocks.ToArray())).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }

    internal class DownloadResponse : Stone.IDownloadResponse<FileMetadata>
    {
        private readonly byte[] content;

        internal DownloadResponse(FileMetadata response, byte[] content)
        {
            Response = response;
            this.content = content;
        }

        public FileMetadata Response { get; }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(content, false));
        }

        public void Dispose()
        {
        }
    }
}
