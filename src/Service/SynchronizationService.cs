using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Drive;
using AlvoLio.Drive.Accessor;
using AlvoLio.Drive.Authorization;
using AlvoLio.Entity;
using AlvoLio.Manager;
using AlvoLio.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WebDav;

namespace AlvoLio.Service
{
    /// <summary>
    /// Lazily created singleton that synchronizes the notes with every enabled drive in the
    /// background, one task per drive in turn. A failed task ends in STATE_FAILED and the others
    /// go on. The events come from the background thread.
    /// </summary>
    public class SynchronizationService
    {
        private static readonly Lazy<SynchronizationService> Instance = new Lazy<SynchronizationService>(() =>
        {
            return new SynchronizationService();
        });

        private readonly object lockObject = new object();
        private List<SynchronizationTask> taskList = new List<SynchronizationTask>();
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private bool isSynchronizing;

        public event SynchronizationEventHandler SynchronizationStarted;
        public event SynchronizationEventHandler SynchronizationTaskItemBegin;
        public event SynchronizationEventHandler SynchronizationTaskItemEnd;
        public event SynchronizationEventHandler SynchronizationCompleted;

        private SynchronizationService()
        {
        }

        public bool IsSynchronizing
        {
            get { return isSynchronizing; }
        }

        /// <summary>
        /// Builds a new task list and runs it; does nothing while a synchronization runs.
        /// </summary>
        public void Start()
        {
            lock (lockObject)
            {
                if (isSynchronizing)
                {
                    return;
                }
                isSynchronizing = true;
                taskList = ListTasks();
                Run(taskList);
            }
        }

        /// <summary>
        /// Runs the failed tasks of the last list again; does nothing while a synchronization runs.
        /// </summary>
        public void Retry()
        {
            lock (lockObject)
            {
                if (isSynchronizing)
                {
                    return;
                }
                isSynchronizing = true;
                List<SynchronizationTask> list = taskList.FindAll(task => task.State == SynchronizationTask.STATE_FAILED);
                foreach (SynchronizationTask task in list)
                {
                    task.State = SynchronizationTask.STATE_WAITING;
                    task.Message = string.Empty;
                }
                Run(list);
            }
        }

        /// <summary>
        /// The running task stops before its next note; it and the tasks not yet run end failed.
        /// </summary>
        public void Stop()
        {
            cancellationTokenSource.Cancel();
        }

        public List<SynchronizationTask> GetTaskList()
        {
            return new List<SynchronizationTask>(taskList);
        }

        /// <summary>
        /// One task per enabled drive: each WebDAV drive that DriveManager lists as enabled, then
        /// Google Drive, Dropbox and OneDrive, each when its sign-in is valid.
        /// </summary>
        private List<SynchronizationTask> ListTasks()
        {
            List<SynchronizationTask> list = new List<SynchronizationTask>();
            foreach (DriveEntity driveEntity in DriveManager.GetInstance().List())
            {
                if (driveEntity.Enabled)
                {
                    list.Add(new TaskItem<WebDavResource>(driveEntity.Url, new SardineAccessor(driveEntity)));
                }
            }
            if (GoogleDriveAuthenticator.IsValid())
            {
                list.Add(new TaskItem<Google.Apis.Drive.v3.Data.File>(Constants.GoogleDrive, new GoogleDriveAccessor()));
            }
            if (DropboxAuthenticator.IsValid())
            {
                list.Add(new TaskItem<Dropbox.Api.Files.Metadata>(Constants.Dropbox, new DropboxAccessor()));
            }
            if (OneDriveAuthenticator.IsValid())
            {
                list.Add(new TaskItem<Microsoft.Graph.DriveItem>(Constants.OneDrive, new OneDriveAccessor()));
            }
            return list;
        }

        /// <summary>
        /// Runs the tasks in turn on a pool thread. When a task ran and no task of the list is left
        /// failed, the time of completion is saved as the last synchronization.
        /// </summary>
        private void Run(List<SynchronizationTask> list)
        {
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            Task.Run(() =>
            {
                SynchronizationStarted?.Invoke();
                foreach (SynchronizationTask task in list)
                {
                    task.State = SynchronizationTask.STATE_RUNNING;
                    SynchronizationTaskItemBegin?.Invoke(task);
                    try
                    {
                        task.Run(token);
                        task.State = SynchronizationTask.STATE_SUCCEEDED;
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                        task.Message = e.GetBaseException().Message;
                        task.State = SynchronizationTask.STATE_FAILED;
                    }
                    SynchronizationTaskItemEnd?.Invoke(task);
                }
                if (list.Count > 0 && !taskList.Exists(task => task.State == SynchronizationTask.STATE_FAILED))
                {
                    Settings.Default.LastSynchronized = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    Settings.Default.Save();
                }
                isSynchronizing = false;
                SynchronizationCompleted?.Invoke();
            });
        }

        public static SynchronizationService GetService()
        {
            return Instance.Value;
        }
    }
}
