/*
 * Implements the same DriveAccessor contract over Microsoft Graph for the signed-in user's
 * OneDrive. Each asynchronous Graph call is blocked on with Wait, Result or
 * GetAwaiter().GetResult(). Initialize must run first: it builds the GraphServiceClient, whose
 * authentication delegate adds one fixed bearer token to each request. Listing methods collect
 * every page of children through the recursive ListPage and pass them to Wrap. Uploads open an
 * upload session and send the file in slices through LargeFileUploadTask. File dates travel in the
 * item's FileSystemInfo rather than in custom properties, and the synchronized folder is the app's
 * special AppRoot folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Microsoft.Graph;
using AlvoLio.Drive.Authorization;
using AlvoLio.Debug;
using AlvoLio.Helper;
using AlvoLio.Storage;
using File = System.IO.File;

namespace AlvoLio.Drive.Accessor
{
    public class OneDriveAccessor : DriveAccessor<DriveItem>
    {
        /// <summary>
        /// Stays null until Initialize runs.
        /// </summary>
        private GraphServiceClient client;
        /// <summary>
        /// Each upload request carries at most 327,680 bytes. For example, a 1,000,000-byte file
        /// goes in four slices: three full ones totalling 983,040 bytes and a last one of 16,960
        /// bytes.
        /// </summary>
        private readonly int sliceSize = 320 * 1024;
        /// <summary>
        /// Passed to every WithMaxRetry call and to each UploadAsync, except in Rename and the
        /// upload-session and content requests, which do not set it.
        /// </summary>
        private readonly int maxRetry = 10;

        override public void Initialize()
        {
            string accessToken = OneDriveAuthenticator.GetAccessToken();
            // A null, empty or whitespace-only token throws before the client is created.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentNullException("Access token is empty.");
            }
            client = new GraphServiceClient(new DelegateAuthenticationProvider((requestMessage) =>
            {
                // The lambda captures this one token value, so a new token takes effect only after
                // Initialize runs again.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                return System.Threading.Tasks.Task.CompletedTask;
            
             }));
            initializationTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        #region Files

        override public void Clean()
        {
            List<DriveFileItem<DriveItem>> list = ListSynchronizedFolder();
            foreach (DriveFileItem<DriveItem> item in list)
            {
                DriveItem file = item.Resource;
                try
                {
                    // Uses the same name test as the Google accessor. Each failure, including the
                    // AggregateException from Wait, is logged and the loop goes on.
                    if (file.Name.EndsWith(Extensions.DELETED,StringComparison.OrdinalIgnoreCase))
                    {
                        client.Me.Drive.Items[file.Id].Request().WithMaxRetry(maxRetry).DeleteAsync().Wait();
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        override public void CreateFile(DriveFileItem<DriveItem> item, string mimeType, string path)
        {
            // A null item, the drive root, names no dates, so the service sets them.
            Microsoft.Graph.FileSystemInfo fileSystemInfo = new Microsoft.Graph.FileSystemInfo()
            {
                CreatedDateTime = item?.CreationDateTime,
                LastModifiedDateTime = item?.ModificationDateTime
            };
            FileInfo fileInfo = new FileInfo(path);
            DriveItemUploadableProperties driveItemUploadableProperties = new DriveItemUploadableProperties
            {
                Name = fileInfo.Name,
                FileSystemInfo = fileSystemInfo
            };
            UploadSession uploadSession;
            if (null == item)
            {
                // The session is addressed by the file's name under the root; Result blocks until
                // the session exists.
                uploadSession = client.Me.Drive.Root.Children[fileInfo.Name].CreateUploadSession(driveItemUploadableProperties).Request().PostAsync().Result;
            }
            else
            {
                DriveItem file = item.Resource;
                uploadSession = client.Me.Drive.Items[file.Id].Children[fileInfo.Name].CreateUploadSession(driveItemUploadableProperties).Request().PostAsync().Result;
            }
            // The stream is not in a using block; the finally below closes it whether the upload
            // succeeds or fails.
            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            LargeFileUploadTask<DriveItem> fileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, sliceSize);
            try
            {
                // No progress callback is passed. Wait wraps any failure in an AggregateException,
                // which is logged and rethrown.
                fileUploadTask.UploadAsync(null, maxRetry).Wait();
            }
            catch (Exception e)
            {
                Logs.Print(e);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// The new folder is POSTed to the children of the parent item, or of the root.
        /// </summary>
        override public void CreateFolder(DriveFileItem<DriveItem> item, string name)
        {
            // The empty Folder facet is what makes Graph create a folder instead of a file.
            DriveItem driveItem = new DriveItem
            {
                Name = name,
                Folder = new Folder()
            };
            if (null == item)
            {
                client.Me.Drive.Root.Children.Request().WithMaxRetry(maxRetry).AddAsync(driveItem).Wait();
            }
            else
            {
                DriveItem file = item.Resource;
                client.Me.Drive.Items[file.Id].Children.Request().WithMaxRetry(maxRetry).AddAsync(driveItem).Wait();
            }
        }

        override public void Delete(DriveFileItem<DriveItem> item)
        {
            DriveItem driveItem = item.Resource;
            // Unlike the Google accessor, a failure is not caught here; it reaches the caller
            // wrapped in an AggregateException.
            client.Me.Drive.Items[driveItem.Id].Request().WithMaxRetry(maxRetry).DeleteAsync().Wait();
        }

        override public void Download(DriveFileItem<DriveItem> item, string destination)
        {
            DriveItem driveItem = item.Resource;
            IDriveItemContentRequest driveItemContentRequest = client.Me.Drive.Items[driveItem.Id].Content.Request();
            using (FileStream destinationStream = File.Create(destination))
            {
                // ResponseContentRead has the whole body read before the stream is returned; it is
                // then copied to the destination file.
                using (var response = driveItemContentRequest.GetAsync(default(CancellationToken), HttpCompletionOption.ResponseContentRead).GetAwaiter().GetResult())
                {
                    response.CopyTo(destinationStream);
                }
            }
        }

        override public void EmptySynchronizedFolder()
        {
            List<DriveFileItem<DriveItem>> list = ListSynchronizedFolder();
            foreach (DriveFileItem<DriveItem> item in list)
            {
                DriveItem file = item.Resource;
                // There is no try here, so the first failed delete stops the loop and leaves the
                // remaining items in place.
                client.Me.Drive.Items[file.Id].Request().WithMaxRetry(maxRetry).DeleteAsync().Wait();
            }
        }

        /// <summary>
        /// Gets the item by its ID; the service throws rather than answering null when the ID is
        /// unknown.
        /// </summary>
        override public bool Exists(DriveFileItem<DriveItem> item)
        {
            DriveItem driveItem = item.Resource;
            var result = client.Me.Drive.Items[driveItem.Id].Request().WithMaxRetry(maxRetry).GetAsync().GetAwaiter().GetResult();
            return null != result;
        }

        override public List<DriveFileItem<DriveItem>> List(DriveFileItem<DriveItem> item)
        {
            List<DriveItem> list = new List<DriveItem>();
            DriveItem file = item.Resource;
            // A null Folder facet means the item is a file; no request is sent, and Wrap receives
            // an empty list.
            if (null != file.Folder)
            {
                IDriveItemChildrenCollectionRequest request = client.Me.Drive.Items[file.Id].Children.Request();
                var result = request.WithMaxRetry(maxRetry).GetAsync().GetAwaiter().GetResult();
                ListPage(result, list);
            }
            return Wrap(item, list);
        }

        override public List<DriveFileItem<DriveItem>> ListRoot()
        {
            List<DriveItem> list = new List<DriveItem>();
            IDriveItemChildrenCollectionRequest request = client.Me.Drive.Root.Children.Request();
            // Only the first page comes back from this request; ListPage follows the
            // NextPageRequest links for the rest.
            var result = request.WithMaxRetry(maxRetry).GetAsync().GetAwaiter().GetResult();
            ListPage(result, list);
            return Wrap(null, list);
        }

        override public List<DriveFileItem<DriveItem>> ListSynchronizedFolder()
        {
            List<DriveItem> list = new List<DriveItem>();
            // Lists the direct children of the app's special folder.
            IDriveItemChildrenCollectionRequest request = client.Me.Drive.Special.AppRoot.Children.Request();
            var result = request.WithMaxRetry(maxRetry).GetAsync().GetAwaiter().GetResult();
            ListPage(result, list);
            return Wrap(null, list);
        }

        override public void Rename(DriveFileItem<DriveItem> item, string name)
        {
            DriveItem driveItem = new DriveItem
            {
                Name = name
            };
            // Only the name is sent, so the update renames the item. This request does not set a
            // retry count.
            client.Me.Drive.Items[item.Resource.Id].Request().UpdateAsync(driveItem).Wait();
        }

        override public void Replace(DriveFileItem<DriveItem> item, string path)
        {
            FileInfo info = new FileInfo(path);
            // The item's dates are sent along with the new content in the session properties.
            Microsoft.Graph.FileSystemInfo fileSystemInfo = new Microsoft.Graph.FileSystemInfo()
            {
                CreatedDateTime = item.CreationDateTime,
                LastModifiedDateTime = item.ModificationDateTime
            };
            DriveItemUploadableProperties driveItemUploadableProperties = new DriveItemUploadableProperties
            {
                Name = info.Name,
                FileSystemInfo = fileSystemInfo
            };

            // The session is addressed by the existing item's ID, so the upload replaces that
            // item's content.
            UploadSession uploadSession = client.Me.Drive.Items[item.Resource.Id].CreateUploadSession(driveItemUploadableProperties).Request().PostAsync().GetAwaiter().GetResult();

            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            LargeFileUploadTask<DriveItem> fileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, sliceSize);
            try
            {
                fileUploadTask.UploadAsync(null, maxRetry).Wait();
            }
            catch (Exception e)
            {
                Logs.Print(e);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }

        override public void UploadToSynchronizedFolder(string path, CustomProperty property, string mimeType)
        {
            FileInfo info = new FileInfo(path);

            Microsoft.Graph.FileSystemInfo fileSystemInfo = new Microsoft.Graph.FileSystemInfo()
            {
                CreatedDateTime = property.CreationDateTime,
                LastModifiedDateTime = property.ModificationDateTime
            };
            DriveItemUploadableProperties driveItemUploadableProperties = new DriveItemUploadableProperties()
            {
                Name = info.Name,
                FileSystemInfo = fileSystemInfo
            };

            // The session is addressed by the file name under the app folder.
            UploadSession uploadSession = client.Me.Drive.Special.AppRoot.Children[info.Name].CreateUploadSession(driveItemUploadableProperties).Request().PostAsync().GetAwaiter().GetResult();

            Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            LargeFileUploadTask<DriveItem> fileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, stream, sliceSize);
            try
            {
                fileUploadTask.UploadAsync(null, maxRetry).Wait();
            }
            catch (Exception e)
            {
                Logs.Print(e);
                throw;
            }
            finally
            {
                stream.Close();
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Builds a fresh list on each call, unlike the Google version, which appends to a list
        /// supplied by the caller.
        /// </summary>
        private List<DriveFileItem<DriveItem>> Wrap(DriveFileItem<DriveItem> parentItem, List<DriveItem> list)
        {
            List<DriveFileItem<DriveItem>> items = new List<DriveFileItem<DriveItem>>();
            foreach (DriveItem file in list)
            {
                DriveFileItem<DriveItem> item = new DriveFileItem<DriveItem>
                {
                    Parent = parentItem,
                    Resource = file,
                    Name = file.Name,
                    Length = file.Size ?? 0,
                    EntityTag = file.ETag,
                    CreationDate = file.FileSystemInfo.CreatedDateTime.Value.ToUnixTimeMilliseconds(),
                    ModificationDate = file.FileSystemInfo.LastModifiedDateTime.Value.ToUnixTimeMilliseconds(),
                    IsDirectory = null != file.Folder
                };
                try
                {
                    Microsoft.Graph.FileSystemInfo fileSystemInfo = file.FileSystemInfo;
                    // CustomProperty repeats the same Unix-millisecond values as CreationDate and
                    // ModificationDate above.
                    CustomProperty property = new CustomProperty()
                    {
                        CreationDate = fileSystemInfo.CreatedDateTime.Value.ToUnixTimeMilliseconds(),
                        ModificationDate = fileSystemInfo.LastModifiedDateTime.Value.ToUnixTimeMilliseconds()
                    };
                    item.CustomProperty = property;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Recurses once for each further page. For example, a listing with three pages nests three
        /// calls and sends two extra requests, all adding to the same list.
        /// </summary>
        private void ListPage(IDriveItemChildrenCollectionPage collectionPage, List<DriveItem> list)
        {
            IList<DriveItem> currentPage = collectionPage.CurrentPage;
            if (null != currentPage && currentPage.Count > 0)
            {
                list.AddRange(currentPage);
            }
            IDriveItemChildrenCollectionRequest collectionRequest = collectionPage.NextPageRequest;
            if (null != collectionRequest)
            {
                var page = collectionRequest.WithMaxRetry(maxRetry).GetAsync().GetAwaiter().GetResult();
                ListPage(page, list);
            }
        }
        #endregion
    }
}
