using System.Threading;

namespace AlvoLio.Drive
{
    /// <summary>
    /// One drive's part of a synchronization, as SynchronizationService runs it and the task window
    /// shows it. State takes one of the STATE_ constants.
    /// </summary>
    public abstract class SynchronizationTask
    {
        public static readonly int STATE_WAITING = 0;
        public static readonly int STATE_RUNNING = 1;
        public static readonly int STATE_SUCCEEDED = 2;
        public static readonly int STATE_FAILED = 3;

        private readonly string name;
        private int state = STATE_WAITING;
        private string message;

        protected SynchronizationTask(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public int State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Why the task failed; empty otherwise.
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Brings the drive and the local notes to the same state; throws when that fails, or when
        /// the token is cancelled between two notes.
        /// </summary>
        public abstract void Run(CancellationToken token);
    }
}
