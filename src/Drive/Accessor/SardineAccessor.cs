/*
 * Implements the drive accessor over WebDAV, using a WebDavClient built from the DriveEntity's
 * Url, Account and Password to list, upload, download, rename and delete remote resources. Every
 * asynchronous client call is blocked on, so each member runs synchronously. Items produced by
 * List carry their WebDavResource, and later calls rebuild URLs from it through SardineHelper. A
 * synchronization folder named by synchronizationDirectory under the drive URL is the target of
 * Clean, EmptySynchronizedFolder and UploadToSynchronizedFolder. Unsuccessful responses are turned
 * into WebException; some members log it and carry on, while others let it reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Storage;
using WebDav;

namespace AlvoLio.Drive.Accessor
{
    public class SardineAccessor : DriveAccessor<WebDavResource>
    {
        /// <summary>
        /// Created by Initialize and shared by every request afterwards.
        /// </summary>
        private WebDavClient client = null;
        private DriveEntity driveEntity = null;
        /// <summary>
        /// Setting a new entity after Initialize does not rebuild the client, which keeps its old
        /// base address and credentials while URLs are built from the new entity.
        /// </summary>
        public DriveEntity DriveEntity
        {
            get
            {
                return driveEntity;
            }
            set
            {
                driveEntity = value;
            }
        }

        /// <summary>
        /// Appended to driveEntity.Url with no separator, so that Url has to end in "/"; a Url
        /// ending in "/dav/" gives "/dav/AlvoLio".
        /// </summary>
        private readonly string synchronizationDirectory = "AlvoLio";
        public SardineAccessor(DriveEntity entity)
        {
            this.driveEntity = entity;
        }

        /// <summary>
        /// Must run before any other member, because client stays null until here. The Mkcol is
        /// waited for, so the folder exists before the first upload; its result is not inspected,
        /// so a folder that already exists does not stop initialization.
        /// </summary>
        public override void Initialize()
        {
            WebDavClientParams clientParams = new WebDavClientParams
            {
                BaseAddress = new Uri(driveEntity.Url),
                Credentials = new NetworkCredential(driveEntity.Account, driveEntity.Password)
            };
            client = new WebDavClient(clientParams);
            client.Mkcol(driveEntity.Url + synchronizationDirectory).Wait();

            // Stores when the client was set up, in Unix milliseconds, in the base-class field.
            initializationTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Deletes only the top-level entries of the synchronization folder whose display name ends
        /// with Extensions.DELETED, ignoring case. Each failure, including a resource without a
        /// display name, is logged, and the loop moves on to the next entry.
        /// </summary>
        public override void Clean()
        {
            foreach (var item in ListSynchronizedFolder())
            {
                WebDavResource resource = item.Resource;
                try
                {
                    if (resource.DisplayName.EndsWith(Extensions.DELETED, StringComparison.OrdinalIgnoreCase))
                    {
                        WebDavResponse response = client.Delete(SardineHelper.GetUrl(driveEntity, resource)).Result;
                        if (!response.IsSuccessful)
                        {
                            throw new WebException(response.StatusCode + " " + response.Description);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// Uploads into the drive root when item is null and into the item's folder otherwise,
        /// appending the local file name directly to that URL. The local file is opened before any
        /// request, so a missing file throws without touching the server.
        /// </summary>
        public override void CreateFile(DriveFileItem<WebDavResource> item, string mimeType, string path)
        {
            FileInfo fi = new FileInfo(path);
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {

                string url = item == null ? SardineHelper.GetUrl(driveEntity) : SardineHelper.GetUrl(driveEntity, item.Resource);

                try
                {
                    WebDavResponse response = client.PutFile(url + fi.Name, fileStream, mimeType).Result;
                    if (!response.IsSuccessful)
                    {
                        throw new WebException(response.StatusCode + " " + response.Description);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Creates the folder under the root or under the given item; any unsuccessful MKCOL, such
        /// as one for a name that already exists, is thrown to the caller.
        /// </summary>
        public override void CreateFolder(DriveFileItem<WebDavResource> item, string name)
        {
            if (item == null)
            {
                string url = SardineHelper.GetUrl(driveEntity) + name;
                WebDavResponse response = client.Mkcol(url).Result;
                if (!response.IsSuccessful)
                {
                    throw new WebException(response.StatusCode + " " + response.Description);
                }
            }
            else
            {
                string url = SardineHelper.GetUrl(driveEntity, item.Resource) + name;
                WebDavResponse response = client.Mkcol(url).Result;
                if (!response.IsSuccessful)
                {
                    throw new WebException(response.StatusCode + " " + response.Description);
                }
            }
        }

        /// <summary>
        /// Failures are only logged, so the caller cannot tell whether the remote item was removed.
        /// </summary>
        public override void Delete(DriveFileItem<WebDavResource> item)
        {
            try
            {
                WebDavResponse response = client.Delete(SardineHelper.GetUrl(driveEntity, item.Resource)).Result;
                if (!response.IsSuccessful)
                {
                    throw new WebException(response.StatusCode + " " + response.Description);
                }
            }
            catch (Exception e)
            {
                AlvoLio.Debug.Logs.Print(e);
            }
        }

        /// <summary>
        /// Only this member passes the URL through SardineHelper.Encode. The status is checked
        /// before the local file is created, so a failed download leaves no file, while File.Create
        /// overwrites an existing destination.
        /// </summary>
        public override void Download(DriveFileItem<WebDavResource> item, string destination)
        {
            string source = SardineHelper.GetUrl(driveEntity, item.Resource);
            WebDavStreamResponse response = client.GetRawFile(SardineHelper.Encode(source)).GetAwaiter().GetResult();
            if (!response.IsSuccessful)
            {
                throw new WebException(response.StatusCode + " " + response.Description);
            }
            using (var fileStream = File.Create(destination))
            {
                response.Stream.CopyTo(fileStream);
            }
            response.Dispose();
        }

        /// <summary>
        /// Deletes every top-level entry of the synchronization folder whatever its name; a WebDAV
        /// DELETE on a collection also removes its contents. A failure on one entry is logged and
        /// the rest are still tried.
        /// </summary>
        public override void EmptySynchronizedFolder()
        {
            foreach (DriveFileItem<WebDavResource> item in ListSynchronizedFolder())
            {
                try
                {
                    WebDavResponse response = client.Delete(SardineHelper.GetUrl(driveEntity, item.Resource)).Result;
                    if (!response.IsSuccessful)
                    {
                        throw new WebException(response.StatusCode + " " + response.Description);
                    }
                }
                catch (Exception e)
                {
                    AlvoLio.Debug.Logs.Print(e);
                }
            }
        }

        public override bool Exists(DriveFileItem<WebDavResource> item)
        {
            return false;
        }


        /// <summary>
        /// Needs a non-null item, because its resource gives the URL; listings of the root and
        /// synchronization folder go through the private overload with a null parent.
        /// </summary>
        public override List<DriveFileItem<WebDavResource>> List(DriveFileItem<WebDavResource> item)
        {
            string url = SardineHelper.GetUrl(driveEntity, item.Resource);
            return List(item, url);
        }

        public override List<DriveFileItem<WebDavResource>> ListRoot()
        {
            return List(null, driveEntity.Url);
        }

        /// <summary>
        /// The trailing "/" makes the URL name the folder itself, which the private List relies on
        /// to skip the folder's own entry.
        /// </summary>
        public override List<DriveFileItem<WebDavResource>> ListSynchronizedFolder()
        {
            return List(null, driveEntity.Url + synchronizationDirectory + "/");
        }

        /// <summary>
        /// Renames by issuing a WebDAV MOVE to a sibling URL made of the parent URL, "/" and the
        /// new name.
        /// </summary>
        public override void Rename(DriveFileItem<WebDavResource> item, string name)
        {
            string url = SardineHelper.GetUrl(driveEntity, item.Resource);
            string parent = SardineHelper.GetParent(url);
            string destination = parent + "/" + name;
            WebDavResponse response = client.Move(url, destination).Result;
            if (!response.IsSuccessful)
            {
                throw new WebException(response.StatusCode + " " + response.Description);
            }
        }

        /// <summary>
        /// Writes to item.Url, the resource Uri recorded by List, instead of a URL rebuilt through
        /// SardineHelper, and sends no content type.
        /// </summary>
        public override void Replace(DriveFileItem<WebDavResource> item, string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    WebDavResponse response = client.PutFile(item.Url, fileStream).Result;
                    if (!response.IsSuccessful)
                    {
                        throw new WebException(response.StatusCode + " " + response.Description);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Puts the file into the synchronization folder under its local name, replacing a remote
        /// file with the same name. The client answers an HTTP error instead of throwing it, so a
        /// refused upload is thrown here to reach the caller.
        /// </summary>
        public override void UploadToSynchronizedFolder(string path, CustomProperty property, string mimeType)
        {
            FileInfo fi = new FileInfo(path);
            string url = this.driveEntity.Url + this.synchronizationDirectory + "/" + fi.Name;
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    WebDavResponse response = this.client.PutFile(url, fileStream, mimeType).Result;
                    if (!response.IsSuccessful)
                    {
                        throw new WebException(response.StatusCode + " " + response.Description);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Issues a PROPFIND on the URL and turns the returned resources into items with parentItem
        /// as their parent. An unsuccessful response or any exception yields an empty list, so
        /// callers cannot tell an empty folder from a failed request.
        /// </summary>
        private List<DriveFileItem<WebDavResource>> List(DriveFileItem<WebDavResource> parentItem, string url)
        {
            List<DriveFileItem<WebDavResource>> list = new List<DriveFileItem<WebDavResource>>();

            try
            {
                PropfindResponse propfindResponse = client.Propfind(url).GetAwaiter().GetResult();
                if (propfindResponse.IsSuccessful)
                {
                    // Only the last segment of the listed path, without its closing slash, is used.
                    // It identifies the entry that PROPFIND returns for the listed folder itself.
                    string directoryName = Path.GetFileName(new Uri(url).AbsolutePath.TrimEnd('/'));
                    foreach (var resource in propfindResponse.Resources)
                    {

                        // Falls back to the last segment of the resource Uri when the server sends
                        // no display name.
                        string name = string.IsNullOrWhiteSpace(resource.DisplayName) ? Path.GetFileName(resource.Uri) : resource.DisplayName;

                        // 记录 Url 以备随机访问之需
                        if (!directoryName.Equals(name))
                        {
                            var driveFileItem = new DriveFileItem<WebDavResource>
                            {
                                Parent = parentItem,
                                Resource = resource,
                                Name = name,
                                MimeType = resource.ContentType,
                                EntityTag = resource.ETag,
                                IsDirectory = resource.IsCollection,
                                Length = resource.ContentLength == null ? 0 : resource.ContentLength.Value,
                                ModificationDate = resource.LastModifiedDate == null ? 0 : new DateTimeOffset(resource.LastModifiedDate.Value).ToUnixTimeMilliseconds(),
                                Url = resource.Uri
                            };
                            list.Add(driveFileItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AlvoLio.Debug.Logs.Print(e);
            }

            return list;
        }

    }
}
