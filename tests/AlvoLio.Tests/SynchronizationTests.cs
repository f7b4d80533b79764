/*
 * Runs note synchronization end to end against a real WebDAV server. WebDavServer starts rclone
 * once for the whole test class, as its IClassFixture. Each test adds notes and drives through the
 * managers, runs SynchronizationService through Synchronize, and checks files under the server's
 * AlvoLio folder or the local notes. Tests that add drives delete them before asserting, so later
 * syncs see only their own. SardineAccessor is used directly to upload, list, rename, empty and
 * download on the server.
 */
using AlvoLio.Database;
using AlvoLio.Delegates;
using AlvoLio.Drive;
using AlvoLio.Drive.Accessor;
using AlvoLio.Entity;
using AlvoLio.Export;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace AlvoLio.Tests
{
    /// <summary>
    /// A real WebDAV server on loopback: rclone serving a folder of its own on a free port, with
    /// the account U and the password P.
    /// </summary>
    public class WebDavServer : IDisposable
    {
        private readonly Process process;

        public WebDavServer()
        {
            // A fresh folder under HOME, so each server starts with no files.
            Root = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "dav" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Port 0 lets the system pick a free port. The listener is stopped at once so that
            // rclone can bind to that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            // U and P are the only credentials rclone accepts, which is what the "wrong" password
            // test relies on.
            process = Process.Start(new ProcessStartInfo("rclone", $"serve webdav \"{Root}\" --addr 127.0.0.1:{port} --user U --pass P") { UseShellExecute = false });
            // Connects every 100 ms until rclone listens. The filter lets the SocketException
            // escape after 100 tries (about 10 s), or as soon as rclone has exited, so the fixture
            // fails instead of waiting forever.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { }
                    break;
                }
                catch (SocketException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Root { get; }

        public string Url { get; }

        public void Dispose()
        {
            // Waits at most 5 s for the killed process to end.
            process.Kill();
            process.WaitForExit(5000);
        }
    }

    public class SynchronizationTests : IClassFixture<WebDavServer>
    {
        /// <summary>
        /// Seeded once from GenerateId and then incremented atomically, so every drive and note
        /// made in the run gets its own id. For example, with a seed N, the first AddNote gets N+1
        /// and the next AddDrive gets N+2.
        /// </summary>
        private static long id = SerializableEntity.GenerateId();
        private readonly WebDavServer server;

        public SynchronizationTests(WebDavServer server)
        {
            this.server = server;
            // xUnit builds a new instance for each test, so the database and managers are reset
            // before every test.
            DatabaseHelper.GetInstance().Initialize();
            CategoryManager.GetInstance().Reset();
            FolderManager.GetInstance().Reset();
            DriveManager.GetInstance().Reset();
        }

        private DriveEntity AddDrive(string password)
        {
            DriveEntity driveEntity = new DriveEntity(Interlocked.Increment(ref id))
            {
                Url = server.Url,
                Account = "U",
                Password = password,
                Name = string.Empty
            };
            DriveManager.GetInstance().Add(driveEntity);
            DriveViewModel.Obtain(driveEntity).SetEnabled(true);
            return driveEntity;
        }

        private static NoteEntity AddNote(string text, long modificationDate)
        {
            NoteEntity noteEntity = new NoteEntity(Interlocked.Increment(ref id))
            {
                FolderId = SerializableEntity.DEFAULT_FOLDER_ID,
                ModificationDate = modificationDate,
                Text = text
            };
            NoteManager.GetInstance().Add(noteEntity);
            return noteEntity;
        }

        private string RemotePath(NoteEntity noteEntity)
        {
            // The tests expect each note on the server as AlvoLio/<Identifier>.textpack under the
            // served root.
            return Path.Combine(server.Root, "AlvoLio", noteEntity.Identifier + ".textpack");
        }

        /// <summary>
        /// Starts (or retries) a synchronization and waits for its end.
        /// </summary>
        private static List<SynchronizationTask> Synchronize(bool retry = false)
        {
            SynchronizationService service = SynchronizationService.GetService();
            using (ManualResetEventSlim completed = new ManualResetEventSlim())
            {
                // Subscribed before Start, so even a sync that finishes at once is seen.
                SynchronizationEventHandler handler = task => completed.Set();
                service.SynchronizationCompleted += handler;
                if (retry) service.Retry(); else service.Start();
                bool done = completed.Wait(TimeSpan.FromSeconds(60));
                // Unsubscribed before the assert, so a timeout still removes the handler and a
                // later sync cannot set the disposed event.
                service.SynchronizationCompleted -= handler;
                Assert.True(done);
            }
            // One task per enabled drive, in the order the drives were added, as the two-drive
            // test shows.
            return service.GetTaskList();
        }

        /// <summary>
        /// So that the next test syncs with its own drives only.
        /// </summary>
        private static void DeleteDrives(params DriveEntity[] drives)
        {
            Array.ForEach(drives, DriveManager.GetInstance().Delete);
        }

        [Fact]
        public void SyncsTwoNotesUp()
        {
            NoteEntity first = AddNote("first", SerializableEntity.GenerateId());
            NoteEntity second = AddNote("second", SerializableEntity.GenerateId());
            DriveEntity drive = AddDrive("P");

            List<SynchronizationTask> tasks = Synchronize();
            DeleteDrives(drive);

            // Single holds because drives from earlier tests were deleted.
            Assert.Equal(SynchronizationTask.STATE_SUCCEEDED, Assert.Single(tasks).State);
            Assert.True(File.Exists(RemotePath(first)));
            Assert.True(File.Exists(RemotePath(second)));
        }

        [Fact]
        public void NewerRemoteNoteReplacesOlderLocalOne()
        {
            // An hour old, so the copy uploaded below counts as newer.
            NoteEntity noteEntity = AddNote("older", DateTimeOffset.Now.AddHours(-1).ToUnixTimeMilliseconds());
            DriveEntity drive = AddDrive("P");
            Synchronize();

            // Another device's newer copy of the note, put on the server.
            NoteEntity newer = new NoteEntity(noteEntity.Id) { FolderId = noteEntity.FolderId, Text = "newer text" };
            SardineAccessor accessor = new SardineAccessor(drive);
            accessor.Initialize();
            accessor.UploadToSynchronizedFolder(TextBundleWrapper.Pack(newer), new CustomProperty(), "application/zip");

            Synchronize();
            DeleteDrives(drive);

            NoteEntity local = new QueryManager().List().Find(n => n.Id == noteEntity.Id);
            Assert.Equal("newer text", local.Text);
        }

        [Fact]
        public void NoteDeletedLocallyIsGoneFromServer()
        {
            NoteEntity noteEntity = AddNote("deleted", SerializableEntity.GenerateId());
            DriveEntity drive = AddDrive("P");
            Synchronize();
            Assert.True(File.Exists(RemotePath(noteEntity)));

            Thread.Sleep(1000); // the server dates the pack at its upload, in whole seconds
            NoteManager.GetInstance().Trash(noteEntity);
            NoteManager.GetInstance().Delete(noteEntity);
            Synchronize();
            DeleteDrives(drive);

            // The pattern matches any file named after the note, not only the .textpack.
            Assert.Empty(Directory.GetFiles(Path.Combine(server.Root, "AlvoLio"), noteEntity.Identifier + "*"));
        }

        [Fact]
        public void EmptyingTheSynchronizedFolderKeepsIt()
        {
            AddNote("emptied", SerializableEntity.GenerateId());
            DriveEntity drive = AddDrive("P");
            Synchronize();
            // The accessor below needs only the DriveEntity object, so the drive can already be
            // gone from the manager.
            DeleteDrives(drive);

            SardineAccessor accessor = new SardineAccessor(drive);
            accessor.Initialize();
            accessor.EmptySynchronizedFolder();
            // GetFileSystemEntries throws if the folder is missing, so this shows the folder was
            // kept and left empty.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(server.Root, "AlvoLio")));
        }

        [Fact]
        public void RefusedDownloadThrows()
        {
            NoteEntity noteEntity = AddNote("vanished", SerializableEntity.GenerateId());
            DriveEntity drive = AddDrive("P");
            Synchronize();
            DeleteDrives(drive);

            SardineAccessor accessor = new SardineAccessor(drive);
            accessor.Initialize();
            var item = accessor.ListSynchronizedFolder().Find(listed => listed.Name.StartsWith(noteEntity.Identifier));
            // After the rename the listed item's path no longer exists on the server, so its
            // download fails with a WebException.
            accessor.Rename(item, "moved" + item.Name);
            Assert.Throws<WebException>(() => accessor.Download(item, Path.Combine(server.Root, "vanished")));
        }

        [Fact]
        public void EncodeEscapesSpacesAndKeepsEscapes()
        {
            // A space becomes %20 and é becomes its UTF-8 bytes %C3%A9, while the %20 already
            // present is kept rather than escaped again to %2520.
            Assert.Equal("http://127.0.0.1/AlvoLio/a%20b%C3%A9/c%20d", SardineHelper.Encode("http://127.0.0.1/AlvoLio/a bé/c%20d"));
        }

        [Fact]
        public void RefusedPasswordFailsOnlyItsTaskAndRetrySucceeds()
        {
            NoteEntity noteEntity = AddNote("refused", SerializableEntity.GenerateId());
            DriveEntity refused = AddDrive("wrong");
            DriveEntity accepted = AddDrive("P");

            List<SynchronizationTask> tasks = Synchronize();
            // The task states follow the order the drives were added: the refused drive fails
            // without stopping the accepted one.
            Assert.Equal(new[] { SynchronizationTask.STATE_FAILED, SynchronizationTask.STATE_SUCCEEDED }, tasks.ConvertAll(task => task.State));

            // The password is changed on the same entity object before Retry.
            refused.Password = "P";
            tasks = Synchronize(true);
            DeleteDrives(refused, accepted);

            Assert.All(tasks, task => Assert.Equal(SynchronizationTask.STATE_SUCCEEDED, task.State));
        }
    }
}
