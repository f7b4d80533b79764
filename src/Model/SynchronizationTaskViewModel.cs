/*
 * Wraps a SynchronizationTask for binding. The setter and Refresh raise a change with an empty
 * property name, which tells WPF to re-read every bound property. Refresh lets callers update the
 * view after the task changes in place.
 */
using AlvoLio.Base;
using AlvoLio.Drive;

namespace AlvoLio.Model
{
    public class SynchronizationTaskViewModel : BaseViewModel
    {
        private SynchronizationTask synchronizationTask;

        public SynchronizationTaskViewModel(SynchronizationTask taskItem)
        {
            this.synchronizationTask = taskItem;
        }

        public SynchronizationTask SynchronizationTask
        {
            get
            {
                return synchronizationTask;
            }
            set
            {
                synchronizationTask = value;
                OnPropertyChanged(string.Empty);
            }
        }

        public void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        public static SynchronizationTaskViewModel Obtain(SynchronizationTask task)
        {
            return new SynchronizationTaskViewModel(task);
        }
    }
}
