/*
 * Adapts the Google Drive v3 API to the DriveAccessor contract and runs each request synchronously
 * through Execute or Upload. Initialize must run first: it builds the DriveService from an access
 * token and stamps initializationTime, and every other method goes through that service field.
 * Listing methods page through Files.List results and pass the raw File resources to Wrap, which
 * turns them into DriveFileItem objects. Wrap reads file dates back from the custom
 * "creation_date" and "modification_date" properties that Replace and UploadToSynchronizedFolder
 * write. The synchronized folder is the app-data space: Clean deletes entries there whose names
 * end in the deleted extension, and EmptySynchronizedFolder deletes all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Download;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Upload;
using AlvoLio.Drive.Authorization;
using AlvoLio.Debug;
using AlvoLio.Storage;
using AlvoLio.Helper;

namespace AlvoLio.Drive.Accessor
{
    public class GoogleDriveAccessor : DriveAccessor<Google.Apis.Drive.v3.Data.File>
    {
        /// <summary>
        /// MIME type Drive gives folders. CreateFolder sets it, List compares against it before
        /// asking for children, and Wrap uses it to set IsDirectory.
        /// </summary>
        public readonly string mimeTypeFolder = "application/vnd.google-apps.folder";
        public readonly string spaceDrive = "drive";
        /// <summary>
        /// Used in two ways: as the Spaces filter on list requests, and as the parent alias for new
        /// files in UploadToSynchronizedFolder.
        /// </summary>
        public readonly string spaceAppFolder = "appDataFolder";

        /// <summary>
        /// Stays null until Initialize runs, so calling any other method first throws a
        /// NullReferenceException.
        /// </summary>
        private DriveService drive;

        override public void Initialize()
        {
            string accessToken = GoogleDriveAuthenticator.GetAccessToken();
            // A null, empty or whitespace-only token stops initialization before any service
            // object is built.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new Exception("Access token is empty.");
            }
            // The token is wrapped as the HTTP client initializer, so every request made through
            // the service carries that same token.
            BaseClientService.Initializer initializer = new BaseClientService.Initializer()
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(accessToken),
                ApplicationName = "AlvoLio"
            };
            drive = new DriveService(initializer);
            // Recorded in Unix milliseconds, and only after the service has been assigned.
            initializationTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        #region Files

        override public void Clean()
        {
            // The list comes from the app-data space only, so files elsewhere in the user's Drive
            // are never examined here.
            List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> list = ListSynchronizedFolder();
            foreach (DriveFileItem<Google.Apis.Drive.v3.Data.File> item in list)
            {
                Google.Apis.Drive.v3.Data.File file = item.Resource;
                try
                {
                    // Only names ending in Extensions.DELETED are removed, compared without regard
                    // to case. A failed delete is logged and the loop moves on, so one bad item
                    // does not stop the rest.
                    if (file.Name.EndsWith(Extensions.DELETED,StringComparison.OrdinalIgnoreCase))
                    {
                        drive.Files.Delete(file.Id).Execute();
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// A null item uploads into the drive root. Upload failures are logged and thrown to the
        /// caller.
        /// </summary>
        override public void CreateFile(DriveFileItem<Google.Apis.Drive.v3.Data.File> item, string mimeType, string path)
        {
            // Only the file-name part of the path becomes the Drive name; for example, a path
            // ending in "\backup\a.zip" uploads as "a.zip".
            FileInfo info = new FileInfo(path);
            Google.Apis.Drive.v3.Data.File fileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Name = info.Name,
                MimeType = mimeType
            };
            if(null == item)
            {
                // "root" is the alias Drive accepts for the top of the user's My Drive.
                fileMetadata.Parents = new List<string>() { @"root" };
            }
            else
            {
                Google.Apis.Drive.v3.Data.File file = item.Resource;
                // The item's resource ID is used as the parent without checking that the item is a
                // folder.
                fileMetadata.Parents = new List<string>() { file.Id };
            }
            // The stream stays open for the whole upload, and using closes it even when the upload
            // throws.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var requestCreate = drive.Files.Create(fileMetadata, stream, mimeType);
                    // Upload() reports failure through its returned progress rather than by
                    // throwing, so a failed progress is thrown here.
                    IUploadProgress progress = requestCreate.Upload();
                    if (progress.Status == UploadStatus.Failed)
                    {
                        throw progress.Exception;
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    // A bare throw keeps the original stack trace after the exception has been
                    // logged.
                    throw;
                }
            }
        }

        /// <summary>
        /// As in CreateFile, a failed request throws to the caller.
        /// </summary>
        override public void CreateFolder(DriveFileItem<Google.Apis.Drive.v3.Data.File> item, string name)
        {
            Google.Apis.Drive.v3.Data.File fileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Name = name,
                MimeType = mimeTypeFolder
            };
            if(null == item)
            {
                fileMetadata.Parents = new List<string>() { @"root" };
            }
            else
            {
                Google.Apis.Drive.v3.Data.File file = item.Resource;
                fileMetadata.Parents = new List<string>() { file.Id };
            }
            // Unlike CreateFile, nothing is logged here; a failing Execute throws straight to the
            // caller.
            drive.Files.Create(fileMetadata).Execute();
        }

        override public void Delete(DriveFileItem<Google.Apis.Drive.v3.Data.File> item)
        {
            Google.Apis.Drive.v3.Data.File file = item.Resource;
            try
            {
                // Failures are logged and swallowed, so the caller cannot tell whether the item
                // was removed.
                drive.Files.Delete(file.Id).Execute();
            }
            catch(Exception e)
            {
                Logs.Print(e);
            }
        }

        override public void Download(DriveFileItem<Google.Apis.Drive.v3.Data.File> item, string destination)
        {
            Google.Apis.Drive.v3.Data.File file = item.Resource;
            FilesResource.GetRequest request = drive.Files.Get(file.Id);
            // File.Create creates or truncates the destination before any bytes arrive, so a
            // download that fails leaves an empty or partial file behind.
            using (FileStream stream = System.IO.File.Create(destination))
            {
                try
                {
                    // DownloadWithStatus writes the file's content into the stream and returns the
                    // final progress; a failed status is rethrown below so it reaches the catch.
                    IDownloadProgress progress = request.DownloadWithStatus(stream);
                    if (progress.Status == DownloadStatus.Failed)
                    {
                        throw progress.Exception;
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    throw;
                }
            }
        }

        override public void EmptySynchronizedFolder()
        {
            List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> list = ListSynchronizedFolder();
            foreach (DriveFileItem<Google.Apis.Drive.v3.Data.File> item in list)
            {
                Google.Apis.Drive.v3.Data.File file = item.Resource;
                try
                {
                    // Unlike Clean, this deletes every entry whatever its name. Each failure is
                    // logged and skipped.
                    drive.Files.Delete(file.Id).Execute();
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        override public bool Exists(DriveFileItem<Google.Apis.Drive.v3.Data.File> item)
        {
            Google.Apis.Drive.v3.Data.File file = item.Resource;
            // Any failure of the Get request, such as an unknown ID, throws out of this method,
            // because nothing here catches it.
            file = drive.Files.Get(file.Id).Execute();
            return null!=file;
        }

        override public List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> List(DriveFileItem<Google.Apis.Drive.v3.Data.File> item)
        {
            List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> list = new List<DriveFileItem<Google.Apis.Drive.v3.Data.File>>();
            Google.Apis.Drive.v3.Data.File file = item.Resource;
            string mimeType = file.MimeType;
            // An item that is not a folder returns an empty list without sending any request.
            if (mimeTypeFolder.Equals(mimeType))
            {
                FilesResource.ListRequest request = drive.Files.List();
                // Matches direct children of this folder and leaves out trashed items.
                request.Q = @"'" + file.Id + @"' in parents and trashed = false";
                // The overload fills the same list object that is returned below, so its return
                // value is not needed here.
                List(item, request, list);
            }
            return list;
        }

        override public List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> ListRoot()
        {
            List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> list = new List<DriveFileItem<Google.Apis.Drive.v3.Data.File>>();
            FilesResource.ListRequest request = drive.Files.List();
            request.Q = @"'root' in parents and trashed = false";
            // A null parent is passed, so the wrapped top-level items have a null Parent.
            return List(null, request, list);
        }


        override public List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> ListSynchronizedFolder()
        {
            List<Google.Apis.Drive.v3.Data.File> list = new List<Google.Apis.Drive.v3.Data.File>();
            string pageToken = null;

            do
            {
                FilesResource.ListRequest request = drive.Files.List();
                // No query is set, so every file in the app-data space is returned, not only the
                // direct children of one folder.
                request.Spaces = spaceAppFolder;
                request.PageToken = pageToken;
                // "files(*)" asks for all fields, which Wrap needs for Size, Md5Checksum,
                // Properties and WebContentLink. nextPageToken drives the loop.
                request.Fields = "nextPageToken, files(*)";
                Google.Apis.Drive.v3.Data.FileList result = request.Execute();
                if (result.Files.Count > 0)
                {
                    list.AddRange(result.Files);
                }
                pageToken = result.NextPageToken;
            } while (!string.IsNullOrWhiteSpace(pageToken));

            List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> items = new List<DriveFileItem<Google.Apis.Drive.v3.Data.File>>();
            return Wrap(null, list, items);
        }

        override public void Rename(DriveFileItem<Google.Apis.Drive.v3.Data.File> item, string name)
        {
            // The metadata carries only a name, so the update changes the name and leaves the
            // content and parents as they are.
            Google.Apis.Drive.v3.Data.File file = new Google.Apis.Drive.v3.Data.File()
            {
                Name = name
            };
            drive.Files.Update(file, item.Resource.Id).Execute();
        }

        override public void Replace(DriveFileItem<Google.Apis.Drive.v3.Data.File> item, string path)
        {
            // The dates are stored as decimal strings of the item's long values; for example, 1234
            // is stored as "1234". ParseCustomProperty reads them back with long.Parse.
            Dictionary<string, string> properties = new Dictionary<string, string>()
            {
                { "creation_date", item.CreationDate.ToString() },
                { "modification_date", item.ModificationDate.ToString() }
            };

            FileInfo info = new FileInfo(path);
            Google.Apis.Drive.v3.Data.File file = new Google.Apis.Drive.v3.Data.File()
            {
                Name = info.Name,
                MimeType = MimeType.APPLICATION_ZIP,
                Properties = properties
            };
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    // Replaces the content of the existing item with that ID. It also sets the
                    // name to the local file's name and rewrites the date properties.
                    var requestUpdate = drive.Files.Update(file, item.Resource.Id, stream, file.MimeType);
                    IUploadProgress progress = requestUpdate.Upload();
                    if (progress.Status == UploadStatus.Failed)
                    {
                        throw progress.Exception;
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    throw;
                }
            }
        }

        override public void UploadToSynchronizedFolder(string path, CustomProperty property, string mimeType)
        {
            FileInfo info = new FileInfo(path);

            FilesResource.ListRequest request = drive.Files.List();
            request.Spaces = spaceAppFolder;
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. For example, a'b\c becomes a\'b\\c; reversing the
            // order would give a\\'b\\c.
            string escapedName = info.Name.Replace(@"\", @"\\").Replace(@"'", @"\'");
            request.Q = @"'appDataFolder' in parents and name = '" + escapedName + @"' and trashed = false";
            Google.Apis.Drive.v3.Data.FileList result = request.Execute();
            // Earlier copies with the same name are deleted first, so the upload below normally
            // leaves a single file with that name. A failed delete is only logged and the upload
            // still goes ahead.
            foreach (Google.Apis.Drive.v3.Data.File file in result.Files)
            {
                try
                {
                    drive.Files.Delete(file.Id).Execute();
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }

            // Uses the same property keys and string format as Replace, so Wrap reads both kinds
            // of upload the same way.
            Dictionary<string, string> properties = new Dictionary<string, string>()
            {
                { "creation_date", property.CreationDate.ToString() },
                { "modification_date", property.ModificationDate.ToString() }
            };
            // The metadata's MIME type is fixed to zip, while the upload's content type below
            // comes from the mimeType argument.
            Google.Apis.Drive.v3.Data.File fileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Parents = new List<string>() { spaceAppFolder },
                Name = info.Name,
                MimeType = MimeType.APPLICATION_ZIP,
                Properties = properties
            };
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    var requestCreate = drive.Files.Create(fileMetadata, stream, mimeType);
                    IUploadProgress progress = requestCreate.Upload();
                    if (progress.Status == UploadStatus.Failed)
                    {
                        throw progress.Exception;
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    throw;
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// The caller sets the query. Each round sets the page token and fields on the same request
        /// object, and all pages are gathered before anything is wrapped.
        /// </summary>
        private List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> List(DriveFileItem<Google.Apis.Drive.v3.Data.File> parentItem, FilesResource.ListRequest request, List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> items)
        {
            List<Google.Apis.Drive.v3.Data.File> list = new List<Google.Apis.Drive.v3.Data.File>();
            string pageToken = null;
            do
            {
                request.PageToken = pageToken;
                request.Fields = "nextPageToken, files(*)";
                Google.Apis.Drive.v3.Data.FileList result = request.Execute();
                if (result.Files.Count > 0)
                {
                    list.AddRange(result.Files);
                }
                pageToken = result.NextPageToken;
            } while (!string.IsNullOrWhiteSpace(pageToken));

            return Wrap(parentItem, list, items);
        }

        /// <summary>
        /// New items are appended to the caller's list, and that same list is returned.
        /// </summary>
        private List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> Wrap(DriveFileItem<Google.Apis.Drive.v3.Data.File> parentItem, List<Google.Apis.Drive.v3.Data.File> list, List<DriveFileItem<Google.Apis.Drive.v3.Data.File>> items)
        {
            foreach (Google.Apis.Drive.v3.Data.File file in list)
            {
                string mimeType = file.MimeType;

                DriveFileItem<Google.Apis.Drive.v3.Data.File> item = new DriveFileItem<Google.Apis.Drive.v3.Data.File>()
                {
                    Parent = parentItem,
                    Resource = file,
                    Name = file.Name,
                    Url = file.WebContentLink,
                    MimeType = mimeType
                };

                // Folders get only IsDirectory set; their length, entity tag and dates keep their
                // default values.
                if (mimeTypeFolder.Equals(mimeType))
                {
                    item.IsDirectory = true;
                }
                else
                {
                    // The dates come from the custom properties written at upload time, not from
                    // Drive's own timestamps.
                    CustomProperty property = ParseCustomProperty(file.Properties);
                    item.Length = file.Size.Value;
                    // The MD5 checksum of the content serves as the entity tag.
                    item.EntityTag = file.Md5Checksum;
                    item.CreationDate = property.CreationDate;
                    item.ModificationDate = property.ModificationDate;
                    item.CustomProperty = property;
                }
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// A missing key throws a KeyNotFoundException and a non-numeric value throws a
        /// FormatException; both are logged, and any date not yet set keeps its default. For
        /// example, if "creation_date" parses but "modification_date" is missing, only CreationDate
        /// is filled in.
        /// </summary>
        private CustomProperty ParseCustomProperty(IDictionary<string, string> map)
        {
            CustomProperty property = new CustomProperty();
            try
            {
                string creationDateTime = map["creation_date"];
                if (!string.IsNullOrWhiteSpace(creationDateTime))
                {
                    property.CreationDate = long.Parse(creationDateTime);
                }
                string modificationDateTime = map["modification_date"];
                if (!string.IsNullOrWhiteSpace(modificationDateTime))
                {
                    property.ModificationDate = long.Parse(modificationDateTime);
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            return property;
        }
        #endregion
    }
}
