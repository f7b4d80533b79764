// Stand-in for the Dropbox.Api package (not served here) and the Dropbox service together, with
// the members Drive/Accessor/DropboxAccessor calls. The app folder is a local folder: the one
// named by the environment variable ALVOLIO_DROPBOX_FOLDER, else AlvoLio.Stubs/Dropbox in the
// user's local application data. Paths are matched without regard to case, as Dropbox does;
// ClientModified is kept as the file's write time (UTC, whole seconds), ContentHash is the
// SHA-256 of the content and Rev is drawn from it. A path that is not found, or is taken where a
// folder is made, throws IOException with Dropbox's error tag; other failures are the file
// system's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Dropbox.Api.Files;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public int MaxRetriesOnError { get; set; }

        public HttpClient HttpClient { get; set; }
    }

    public class DropboxClient
    {
        /// <summary>
        /// The token and the config are ignored here, so there are no retries and no HttpClient in
        /// use. The real client sends the token with each request and uses the config for retries
        /// and HTTP.
        /// </summary>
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
    }
}

namespace Dropbox.Api.Stone
{
    public interface IDownloadResponse<TResponse>
    {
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
        /// <summary>
        /// autorename is dropped, so a taken path always fails. The real call with autorename true
        /// picks a free name instead.
        /// </summary>
        public CreateFolderArg(string path, bool autorename = false)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class DeleteArg
    {
        /// <summary>
        /// parentRev is dropped, so the delete happens whatever the current revision is. The real
        /// call deletes only when that revision matches.
        /// </summary>
        public DeleteArg(string path, string parentRev = null)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public class DownloadArg
    {
        /// <summary>
        /// rev is dropped and the current content is always read, whereas the real call reads the
        /// given revision.
        /// </summary>
        public DownloadArg(string path, string rev = null)
        {
            Path = path;
        }

        public string Path { get; }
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
        /// <summary>
        /// Only the path is kept, so recursive and the other flags have no effect and a listing
        /// holds just the folder's direct children.
        /// </summary>
        public ListFolderArg(string path, bool recursive = false, bool includeMediaInfo = false, bool includeDeleted = false, bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true)
        {
            Path = path;
        }

        public string Path { get; }
    }

    /// <summary>
    /// A folder's whole listing: there is no further page.
    /// </summary>
    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; internal set; }

        public string Cursor { get; }

        public bool HasMore { get; }
    }

    public class RelocationArg
    {
        /// <summary>
        /// Only the two paths are kept; autorename and the other flags have no effect.
        /// </summary>
        public RelocationArg(string fromPath, string toPath, bool allowSharedFolder = false, bool autorename = false, bool allowOwnershipTransfer = false)
        {
            FromPath = fromPath;
            ToPath = toPath;
        }

        public string FromPath { get; }

        public string ToPath { get; }
    }

    public class CommitInfo
    {
        /// <summary>
        /// mode, autorename and mute are dropped, so each upload replaces an existing file. The
        /// real default mode, Add, never overwrites an existing file.
        /// </summary>
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
        {
            Path = path;
            ClientModified = clientModified;
        }

        public string Path { get; }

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
        /// <summary>
        /// The offset is neither kept nor checked. The real service rejects an append whose offset
        /// differs from the number of bytes it has received.
        /// </summary>
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }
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
        /// <summary>
        /// Sessions live only in this process's memory and are lost when it ends, unlike the
        /// service's, which are held on the server.
        /// </summary>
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
            return Task.Run(() => (Stone.IDownloadResponse<FileMetadata>)new DownloadResponse(File.ReadAllBytes(Local(arg.Path))));
        }

        public Task<Metadata> GetMetadataAsync(GetMetadataArg arg)
        {
            return Task.Run(() => Find(arg.Path));
        }

        public Task<ListFolderResult> ListFolderAsync(ListFolderArg arg)
        {
            return Task.Run(() => new ListFolderResult
            {
                Entries = Directory.EnumerateFileSystemEntries(Local(arg.Path)).Select(entry => Describe(entry)).ToList()
            });
        }

        /// <summary>
        /// A listing has no further page, so there is nothing to continue.
        /// </summary>
        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            // The cursor is ignored, and an empty page comes back for any value, valid or not.
            return Task.FromResult(new ListFolderResult { Entries = new List<Metadata>() });
        }

        public Task DeleteV2Async(string path)
        {
            return DeleteV2Async(new DeleteArg(path));
        }

        public Task DeleteV2Async(DeleteArg arg)
        {
            return Task.Run(() =>
            {
                Metadata metadata = Find(arg.Path);
                string local = Local(arg.Path);
                if (metadata.IsFolder)
                {
                    Directory.Delete(local, true);
                }
                else
                {
                    File.Delete(local);
                }
            });
        }

        public Task CreateFolderV2Async(CreateFolderArg arg)
        {
            return Task.Run(() =>
            {
                string local = Local(arg.Path);
                if (Directory.Exists(local) || File.Exists(local))
                {
                    throw new IOException("path/conflict/folder/");
                }
                Directory.CreateDirectory(local);
            });
        }

        public Task MoveV2Async(RelocationArg arg)
        {
            return Task.Run(() =>
            {
                string from = Local(arg.FromPath);
                string to = Local(arg.ToPath);
                if (Directory.Exists(from))
                {
                    Directory.Move(from, to);
                }
                else
                {
                    File.Move(from, to);
                }
            });
        }

        private static MemoryStream Append(UploadSessionCursor cursor, Stream body)
        {
            MemoryStream buffer = sessions[cursor.SessionId];
            body.CopyTo(buffer);
            return buffer;
        }

        /// <summary>
        /// Writes the content as the commit says: parent folders are made as needed, and the
        /// client's date becomes the file's write time.
        /// </summary>
        private FileMetadata Write(CommitInfo commit, Stream body)
        {
            string local = Local(commit.Path);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (FileStream stream = File.Create(local))
            {
                body.CopyTo(stream);
            }
            DateTime modified = (commit.ClientModified ?? DateTime.UtcNow).ToUniversalTime();
            File.SetLastWriteTimeUtc(local, new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc));
            return (FileMetadata)Find(commit.Path);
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
                return new FolderMetadata { Name = Path.GetFileName(local), PathLower = display.ToLowerInvariant() };
            }
            string hash = ContentHash(local);
            DateTime modified = File.GetLastWriteTimeUtc(local);
            return new FileMetadata
            {
                Name = Path.GetFileName(local),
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
        /// The SHA-256 of the file, in hex: the callers only compare it for equality.
        /// </summary>
        private static string ContentHash(string local)
        {
            // Dropbox's own content hash is the SHA-256 of the concatenated SHA-256 hashes of each
            // 4 MiB block. Values made here therefore differ from real ones and only compare with
            // each other.
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(local))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }

    internal class DownloadResponse : Stone.IDownloadResponse<FileMetadata>
    {
        private readonly byte[] content;

        internal DownloadResponse(byte[] content)
        {
            this.content = content;
        }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(content, false));
        }
    }
}
