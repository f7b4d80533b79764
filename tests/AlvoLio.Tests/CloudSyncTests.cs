/*
 * Runs the synchronization service end to end against the Dropbox and OneDrive accessors, each
 * pointed by an environment variable at a fresh folder under HOME that serves as its drive. A test
 * stores a sign-in, adds notes through NoteManager, then calls Synchronize, which starts the
 * service from GetService, blocks until its completion event and then reads the task list, where
 * each drive's task is found by name. Scenario checks upload, download of a copy placed by a
 * second accessor, removal of a deleted note's pack, and that signing out drops the drive's task.
 * Each test clears its sign-in in a finally block.
 */
using AlvoLio.Authorization;
using AlvoLio.Common;
using AlvoLio.Delegates;
using AlvoLio.Drive;
using AlvoLio.Drive.Accessor;
using AlvoLio.Drive.Authorization;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Manager;
using AlvoLio.Service;
using AlvoLio.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace AlvoLio.Tests
{
    /// <summary>
    /// Syncs through the Dropbox and OneDrive stand-ins, each keeping its drive in a folder of
    /// the test's own, with a sign-in stored as the token exchange stores it.
    /// </summary>
    public class CloudSyncTests
    {
        /// <summary>
        /// One sign-in response serves both drives: it is deserialized into a Token and also handed
        /// over as raw text, with an expiry of 3600 seconds.
        /// </summary>
        private const string Json = "{\"access_token\":\"signed-in\",\"expires_in\":3600}";

        /// <summary>
        /// Every test starts from an opened workspace and a reset DriveManager, before any sign-in
        /// is stored.
        /// </summary>
        public CloudSyncTests()
        {
            Workspace.Open();
            DriveManager.GetInstance().Reset();
        }

        /// <summary>
        /// Notes go into the default folder with a modification time two seconds before now, in
        /// Unix milliseconds as the entity stores it.
        /// </summary>
        private static NoteEntity AddNote(string text)
        {
            NoteEntity noteEntity = new NoteEntity(Workspace.NewId())
            {
                FolderId = SerializableEntity.DEFAULT_FOLDER_ID,
                ModificationDate = DateTimeOffset.Now.AddSeconds(-2).ToUnixTimeMilliseconds(),
                Text = text
            };
            NoteManager.GetInstance().Add(noteEntity);
            return noteEntity;
        }

        /// <summary>
        /// The completion event, not the return of Start, marks the end of a run, so the task list
        /// is read only after it fires.
        /// </summary>
        private static List<SynchronizationTask> Synchronize()
        {
            SynchronizationService service = SynchronizationService.GetService();
            using (ManualResetEventSlim completed = new ManualResetEventSlim())
            {
                // The handler is attached before Start so a run that ends at once is not missed;
                // the event stays set, so Wait returns even if it fired first.
                SynchronizationEventHandler handler = task => completed.Set();
                service.SynchronizationCompleted += handler;
                service.Start();
                // A run that does not finish within 60 seconds fails the test instead of hanging
                // it.
                Assert.True(completed.Wait(TimeSpan.FromSeconds(60)));
                // Detached before the event is disposed at the end of the using block, so later
                // runs do not signal it.
                service.SynchronizationCompleted -= handler;
            }
            return service.GetTaskList();
        }

        /// <summary>
        /// Two notes go up; another device's newer copy of the first comes down; the second,
        /// deleted here, leaves the drive; after signing out the drive has no task.
        /// </summary>
        private static void Scenario<T>(string name, Func<DriveAccessor<T>> accessor, Func<bool> isValid, Action clear, string folder)
        {
            NoteEntity first = AddNote("first");
            NoteEntity second = AddNote("second");
            // A note's pack on the drive is named from its Identifier plus the TEXT_PACK
            // extension, directly inside the drive folder.
            string firstPack = Path.Combine(folder, first.Identifier + Extensions.TEXT_PACK);
            string secondPack = Path.Combine(folder, second.Identifier + Extensions.TEXT_PACK);
            try
            {
                // Find gives null when the service lists no task with this name, so a drive that
                // is not signed in fails here.
                Assert.Equal(SynchronizationTask.STATE_SUCCEEDED, Synchronize().Find(task => task.Name == name).State);
                Assert.True(File.Exists(firstPack) && File.Exists(secondPack));

                // A second accessor plays the other device, uploading a pack built from a fresh
                // entity that carries the first note's id and folder.
                DriveAccessor<T> other = accessor();
                other.Initialize();
                other.UploadToSynchronizedFolder(TextBundleWrapper.Pack(new NoteEntity(first.Id) { FolderId = first.FolderId, Text = "newer text" }), new CustomProperty(), "application/zip");
                // The second note is trashed and then deleted before the next run, which must then
                // remove its pack from the drive.
                NoteManager.GetInstance().Trash(second);
                NoteManager.GetInstance().Delete(second);

                Assert.Equal(SynchronizationTask.STATE_SUCCEEDED, Synchronize().Find(task => task.Name == name).State);
                // Read from the database, so the text downloaded by the second run must have
                // replaced the local one.
                Assert.Equal("newer text", new QueryManager().List().Find(n => n.Id == first.Id).Text);
                // Any file starting with the second note's Identifier counts, not only its pack.
                Assert.Empty(Directory.GetFiles(folder, second.Identifier + "*"));
            }
            finally
            {
                // Clearing in finally keeps a failed assertion from leaving the sign-in stored for
                // later tests.
                clear();
            }
            // After Clear the stored sign-in is no longer valid, and the next run lists no task
            // for this drive.
            Assert.False(isValid());
            Assert.DoesNotContain(Synchronize(), task => task.Name == name);
        }

        /// <summary>
        /// Gives each test a new drive folder and exports its path through the named variable for
        /// the accessor to read, e.g. ALVOLIO_DROPBOX_FOLDER becomes HOME/ALVOLIO_DROPBOX_FOLDER
        /// followed by 32 hex digits. Path.Combine throws if HOME is unset.
        /// </summary>
        private static string Folder(string variable)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), variable + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(variable, folder);
            return folder;
        }

        [Fact]
        public void DropboxSync()
        {
            string folder = Folder("ALVOLIO_DROPBOX_FOLDER");
            DropboxAuthenticator.SaveCredentials(JsonConvert.DeserializeObject<Token>(Json), Json);
            Scenario(Constants.Dropbox, () => new DropboxAccessor(), DropboxAuthenticator.IsValid, DropboxAuthenticator.Clear, folder);
        }

        /// <summary>
        /// A second sync with nothing changed uploads nothing: the packs keep their revision.
        /// </summary>
        [Fact]
        public void DropboxSyncUnchanged()
        {
            Folder("ALVOLIO_DROPBOX_FOLDER");
            DropboxAuthenticator.SaveCredentials(JsonConvert.DeserializeObject<Token>(Json), Json);
            AddNote("unchanged");
            DropboxAccessor accessor = new DropboxAccessor();
            // Joins every item's name with its Dropbox revision, so re-uploading any pack changes
            // the string.
            Func<string> revisions = () => string.Join(",", accessor.ListSynchronizedFolder().ConvertAll(i => i.Name + ((Dropbox.Api.Files.FileMetadata)i.Resource).Rev));
            try
            {
                Synchronize();
                // Initialized only after the first run, and before the first listing.
                accessor.Initialize();
                string first = revisions();
                Thread.Sleep(2000); // a pack made again would differ in its zip entries' times
                Synchronize();
                Assert.Equal(first, revisions());
            }
            finally
            {
                DropboxAuthenticator.Clear();
            }
        }

        [Fact]
        public void OneDriveSync()
        {
            string folder = Folder("ALVOLIO_ONEDRIVE_FOLDER");
            OneDriveAuthenticator.SaveCredentials(JsonConvert.DeserializeObject<Token>(Json), Json);
            // OneDrive keeps the synchronized packs under Apps/AlvoLio inside the drive folder.
            Scenario(Constants.OneDrive, () => new OneDriveAccessor(), OneDriveAuthenticator.IsValid, OneDriveAuthenticator.Clear, Path.Combine(folder, "Apps", "AlvoLio"));
        }

        /// <summary>
        /// A file made with no parent item goes into the drive's root, where it is then found.
        /// </summary>
        [Fact]
        public void OneDriveCreatesFileInRootAndFindsIt()
        {
            string folder = Folder("ALVOLIO_ONEDRIVE_FOLDER");
            OneDriveAuthenticator.SaveCredentials(JsonConvert.DeserializeObject<Token>(Json), Json);
            OneDriveAccessor accessor = new OneDriveAccessor();
            string path = TextBundleWrapper.Pack(AddNote("root"));
            try
            {
                accessor.Initialize();
                // With a null parent the file lands directly in the drive folder, beside the Apps
                // folder rather than in it.
                accessor.CreateFile(null, "application/zip", path);
                Assert.True(File.Exists(Path.Combine(folder, Path.GetFileName(path))));
                // Find gives null if ListRoot does not list the file by its name.
                Assert.True(accessor.Exists(accessor.ListRoot().Find(item => item.Name == Path.GetFileName(path))));
            }
            finally
            {
                OneDriveAuthenticator.Clear();
            }
        }
    }
}
