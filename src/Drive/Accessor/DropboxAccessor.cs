/*
 * Reads and writes a Dropbox account through the Dropbox SDK as one implementation of the generic
 * drive accessor, with Dropbox Metadata as each item's resource. Initialize must run first,
 * because every other method goes through the client it builds. Listing methods turn SDK entries
 * into DriveFileItem wrappers, and the other methods address items by the lowercase path stored in
 * those wrappers. Uploads from CreateFile, Replace and UploadToSynchronizedFolder all go through
 * UploadWithChunk, which overwrites the target and sets its client-modified time. Every call
 * blocks on the async SDK tasks, so each method returns only once its request has finished.
 */
using Dropbox.Api;
using Dropbox.Api.Files;
using Dropbox.Api.FileProperties;
using Dropbox.Api.Stone;
using AlvoLio.Debug;
using AlvoLio.Drive.Authorization;
using AlvoLio.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AlvoLio.Drive.Accessor
{
    public class DropboxAccessor : DriveAccessor<Metadata>
    {
        /// <summary>
        /// Number of times the SDK retries a failed request; passed into the client configuration.
        /// </summary>
        private readonly int maxRetry = 10;
        private DropboxClient client;

        /// <summary>
        /// Fetches the stored token, builds an HTTP client with a 10 second read/write timeout and
        /// a 20 minute overall request timeout, then records when the accessor was initialized, in
        /// Unix milliseconds.
        /// </summary>
        public override void Initialize()
        {
            string token = DropboxAuthenticator.GetAccessToken();

            // A blank token stops initialization here, so no client is ever created and later
            // calls cannot run.
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new Exception("Access token is empty.");
            }

            DropboxClientConfig config = new DropboxClientConfig
            {
                MaxRetriesOnError = maxRetry,
                HttpClient = new HttpClient(new WebRequestHandler
                {
                    ReadWriteTimeout = 10 * 1000
                })
                {
                    Timeout = TimeSpan.FromMinutes(20)
                }
            };

            // The bearer header is set on the shared HttpClient as well as passing the token to
            // the client constructor.
            config.HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            client = new DropboxClient(token, config);

            initializationTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Removes root entries whose name ends with the deleted-marker extension, compared
        /// case-insensitively. Each failure is logged and the loop moves on, so one bad entry does
        /// not stop the rest.
        /// </summary>
        public override void Clean()
        {
            foreach (DriveFileItem<Metadata> item in ListSynchronizedFolder())
            {
                Metadata metadata = item.Resource;
                try
                {
                    if (metadata.Name.EndsWith(Extensions.DELETED, StringComparison.OrdinalIgnoreCase))
                    {
                        client.Files.DeleteV2Async(metadata.PathLower).Wait();
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// With no parent item the file goes to the root and gets the current time; otherwise it
        /// goes under the parent's path and takes the parent item's creation time as its
        /// modification time.
        /// </summary>
        public override void CreateFile(DriveFileItem<Metadata> item, string mimeType, string path)
        {
            FileInfo fileInfo = new FileInfo(path);

            if (item == null)
            {
                UploadWithChunk(path, $"/{fileInfo.Name}", DateTime.Now);
            }
            else
            {
                UploadWithChunk(path, $"{item.Resource.PathLower}/{fileInfo.Name}", item.CreationDateTime);
            }
        }

        /// <summary>
        /// Creates the folder at the root or under the parent's path; autorename is off, so Dropbox
        /// does not pick a new name when that path is taken.
        /// </summary>
        public override void CreateFolder(DriveFileItem<Metadata> item, string name)
        {
            if (item == null)
            {
                CreateFolderArg arg = new CreateFolderArg($"/{name}", false);

                client.Files.CreateFolderV2Async(arg).Wait();
            }
            else
            {
                CreateFolderArg arg = new CreateFolderArg($"{item.Resource.PathLower}/{name}", false);

                client.Files.CreateFolderV2Async(arg).Wait();
            }
        }

        public override void Delete(DriveFileItem<Metadata> item)
        {
            DeleteArg arg = new DeleteArg(item.Resource.PathLower, null);

            client.Files.DeleteV2Async(arg).Wait();
        }

        /// <summary>
        /// Only file entries are downloaded; for a folder nothing happens and no local file is
        /// created.
        /// </summary>
        public override void Download(DriveFileItem<Metadata> item, string destination)
        {
            Metadata metadata = item.Resource;

            if (metadata.IsFile)
            {
                using (FileStream fs = System.IO.File.Create(destination))
                {
                    FileMetadata file = (FileMetadata)metadata;
                    // Passing the revision from the listing asks for that exact version rather
                    // than whatever is newest.
                    DownloadArg arg = new DownloadArg(file.PathLower, file.Rev);
                    TaskAwaiter<IDownloadResponse<FileMetadata>> awaiter = client.Files.DownloadAsync(arg).GetAwaiter();
                    Stream network = awaiter.GetResult().GetContentAsStreamAsync().GetAwaiter().GetResult();
                    // A failed copy is logged and thrown to the caller; the partial file stays at
                    // the destination.
                    try
                    {
                        network.CopyTo(fs);
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                        throw;
                    }
                    finally
                    {
                        network?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every root entry one by one, logging and skipping any entry whose delete fails.
        /// </summary>
        public override void EmptySynchronizedFolder()
        {
            foreach (DriveFileItem<Metadata> item in ListSynchronizedFolder())
            {
                Metadata metadata = item.Resource;
                try
                {
                    client.Files.DeleteV2Async(metadata.PathLower).Wait();
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// Looks the item's path up again on the server and reports whether metadata came back.
        /// </summary>
        public override bool Exists(DriveFileItem<Metadata> item)
        {
            Metadata metadata = item.Resource;
            GetMetadataArg getMetadataArg = new GetMetadataArg(metadata.PathLower);

            metadata = client.Files.GetMetadataAsync(getMetadataArg).GetAwaiter().GetResult();

            return metadata != null;
        }

        /// <summary>
        /// Returns the direct children of a folder item, with every page gathered; a file item
        /// gives an empty list.
        /// </summary>
        public override List<DriveFileItem<Metadata>> List(DriveFileItem<Metadata> item)
        {
            List<DriveFileItem<Metadata>> list = new List<DriveFileItem<Metadata>>();
            Metadata metadata = item.Resource;
            if (metadata.IsFolder)
            {
                FolderMetadata folder = (FolderMetadata)metadata;
                // A non-recursive listing, so only the folder's immediate entries are returned.
                ListFolderArg arg = new ListFolderArg(folder.PathLower, false, false, false, false, true);

                ListFolderResult result = client.Files.ListFolderAsync(arg).GetAwaiter().GetResult();
                List(item, result, list);
            }

            return list;
        }

        /// <summary>
        /// An empty path means the account root in the Dropbox API.
        /// </summary>
        public override List<DriveFileItem<Metadata>> ListRoot()
        {
            List<DriveFileItem<Metadata>> list = new List<DriveFileItem<Metadata>>();

            ListFolderArg arg = new ListFolderArg(string.Empty, false, false, false, false, true);

            ListFolderResult result = client.Files.ListFolderAsync(arg).GetAwaiter().GetResult();
            return List(null, result, list);
        }

        /// <summary>
        /// Lists the same root as ListRoot, so the synchronized folder is the root of the space the
        /// token can reach.
        /// </summary>
        public override List<DriveFileItem<Metadata>> ListSynchronizedFolder()
        {
            List<DriveFileItem<Metadata>> list = new List<DriveFileItem<Metadata>>();
            ListFolderArg arg = new ListFolderArg(string.Empty, false, false, false, false, true);

            ListFolderResult result = client.Files.ListFolderAsync(arg).GetAwaiter().GetResult();
            return List(null, result, list);
        }

        /// <summary>
        /// Keeps the parent folder and swaps the last path segment, then moves the item. For
        /// "/docs/a.txt" renamed to "b.txt", the slash sits at position 5 and the target becomes
        /// "/docs/b.txt". For "/a.txt" the slash is at 0 and the target is "/b.txt".
        /// </summary>
        public override void Rename(DriveFileItem<Metadata> item, string name)
        {
            Metadata metadata = item.Resource;
            string destination = metadata.PathLower;

            int position = destination.LastIndexOf("/");
            if (position == 0)
            {
                destination = $"/{name}";
            }
            else if (position > 0)
            {
                destination = $"{destination.Substring(0, position)}/{name}";
            }

            // Autorename is off here too, so a name clash is left for the server to report.
            RelocationArg arg = new RelocationArg(metadata.PathLower, destination, false, false, false);

            client.Files.MoveV2Async(arg).Wait();
        }

        public override void Replace(DriveFileItem<Metadata> item, string path)
        {
            // Overwrites the item in place at its own path and stamps it with the current time.
            UploadWithChunk(path, item.Resource.PathLower, DateTime.Now);
        }

        public override void UploadToSynchronizedFolder(string path, CustomProperty property, string mimeType)
        {
            FileInfo fileInfo = new FileInfo(path);
            // The file lands at the root under its local name, stamped with the modification time
            // carried in the property.
            UploadWithChunk(path, $"/{fileInfo.Name}", property.ModificationDateTime);
        }

        /// <summary>
        /// Files of 128 KiB or less go up in one request. Larger files use an upload session: the
        /// first chunk starts it, middle chunks append, and the last chunk finishes and commits.
        /// For a 307200 byte file, chunkCount is ceil(2.34) = 3. Chunk 0 starts the session, chunk
        /// 1 appends at offset 131072, and chunk 2 commits its remaining 45056 bytes at offset
        /// 262144.
        /// </summary>
        private void UploadWithChunk(string path, string destination, DateTime modificationDateTime)
        {
            int chunkSize = 128 * 1024;

            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // A file of exactly 131072 bytes is not greater than the chunk size, so it takes
                // the single-request path.
                if (stream.Length > chunkSize)
                {
                    int chunkCount = (int)Math.Ceiling((double)stream.Length / chunkSize);
                    byte[] buffer = new byte[chunkSize];
                    string sessionId = null;
                    for (int index = 0; index < chunkCount; index++)
                    {
                        int bytesRead = stream.Read(buffer, 0, chunkSize);
                        // The MemoryStream wraps only the bytesRead bytes just read, so a short
                        // final chunk sends no stale bytes left in the buffer.
                        using (MemoryStream memStream = new MemoryStream(buffer, 0, bytesRead))
                        {
                            if (index == 0)
                            {
                                UploadSessionStartArg startArg = new UploadSessionStartArg();
                                TaskAwaiter<UploadSessionStartResult> awaiter = client.Files.UploadSessionStartAsync(startArg, memStream).GetAwaiter();
                                sessionId = awaiter.GetResult().SessionId;
                            }
                            else
                            {
                                // The cursor offset is the count of bytes already sent, computed
                                // as full chunks times index; this holds because every chunk
                                // before the last is a full chunk.
                                UploadSessionCursor uploadSessionCursor = new UploadSessionCursor(sessionId, (ulong)chunkSize * (ulong)index);
                                if (index == (chunkCount - 1))
                                {
                                    // Overwrite mode replaces any existing file at the
                                    // destination, and the given time becomes the file's
                                    // client-modified date.
                                    CommitInfo commitInfoWithSpecificDate = new CommitInfo(destination, WriteMode.Overwrite.Instance, false, modificationDateTime, false);
                                    UploadSessionFinishArg finishArg = new UploadSessionFinishArg(uploadSessionCursor, commitInfoWithSpecificDate);
                                    client.Files.UploadSessionFinishAsync(finishArg, memStream).Wait();
                                }
                                else
                                {
                                    UploadSessionAppendArg appendArg = new UploadSessionAppendArg(uploadSessionCursor);
                                    client.Files.UploadSessionAppendV2Async(appendArg, memStream).Wait();
                                }
                            }
                        }
                    }
                }
                else
                {
                    UploadArg arg = new UploadArg(destination, WriteMode.Overwrite.Instance, false, modificationDateTime, false);
                    client.Files.UploadAsync(arg, stream).Wait();
                }
            }
        }

        /// <summary>
        /// Adds the entries of result and then of each following page, fetched with the cursor
        /// until HasMore is false, into the given list and returns that same list. Files get name,
        /// size, content hash as entity tag and client-modified time in Unix milliseconds, mirrored
        /// into a new CustomProperty. Folders are flagged as directories. Entries of any other kind
        /// are added with only their parent and resource set.
        /// </summary>
        private List<DriveFileItem<Metadata>> List(DriveFileItem<Metadata> parentItem, ListFolderResult result, List<DriveFileItem<Metadata>> list)
        {
            while (true)
            {
                foreach (Metadata metadata in result.Entries)
                {
                    DriveFileItem<Metadata> item = new DriveFileItem<Metadata>
                    {
                        Parent = parentItem,
                        Resource = metadata
                    };
                    if (metadata.IsFile)
                    {
                        FileMetadata file = (FileMetadata)metadata;
                        item.Name = file.Name;
                        item.Length = (long)file.Size;
                        item.EntityTag = file.ContentHash;
                        item.ModificationDate = new DateTimeOffset(file.ClientModified).ToUnixTimeMilliseconds();
                        CustomProperty property = new CustomProperty
                        {
                            ModificationDate = item.ModificationDate
                        };
                        item.CustomProperty = property;
                    }
                    else if (metadata.IsFolder)
                    {
                        item.IsDirectory = true;
                        FolderMetadata folder = (FolderMetadata)metadata;
                        item.Name = folder.Name;
                    }

                    list.Add(item);
                }

                if (!result.HasMore)
                {
                    break;
                }

                result = client.Files.ListFolderContinueAsync(result.Cursor).GetAwaiter().GetResult();
            }

            return list;
        }

    }
}
