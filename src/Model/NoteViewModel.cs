/*
 * Wraps a note entity for binding. It exposes the note's dates as local DateTime values, a
 * sort-dependent date, attachment counts, and view state such as selection, check, keywords and
 * metadata visibility. Attachment paths live in an observable collection guarded by lockObject,
 * which is also registered with WPF, so LoadAttachments can fill it from a thread-pool task while
 * the UI reads it. AddAttachment and ResetAttachments change the collection and the entity's
 * attachment string together under that lock.
 */
using AlvoLio.Base;
using AlvoLio.Common;
using AlvoLio.Entity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Threading.Tasks;

namespace AlvoLio.Model
{
    public class NoteViewModel : BaseViewModel
    {
        private readonly object lockObject = new object();

        private NoteEntity noteEntity;
        private readonly ObservableCollection<string> attachmentCollection = new ObservableCollection<string>();
        private string keywords;
        private bool isSelected;
        private bool isChecked;
        private SortType sortType;
        private Visibility metadataVisibility = Visibility.Collapsed;

        private NoteViewModel(NoteEntity noteEntity)
        {
            NoteEntity = noteEntity;
            // The stored preview setting is an int cast to SortType. A value naming no member is
            // kept as it is, and SortedDate then uses ModificationDate.
            SortType = (SortType) Properties.Settings.Default.PreviewSortType;
            BindingOperations.EnableCollectionSynchronization(attachmentCollection, lockObject);
        }

        public NoteEntity NoteEntity
        {
            get
            {
                return noteEntity;
            }
            set
            {
                noteEntity = value;
                OnPropertyChanged(nameof(NoteEntity));
            }
        }

        public ObservableCollection<string> AttachmentCollection
        {
            get
            {
                return attachmentCollection;
            }
        }

        /// <summary>
        /// Returns before the load finishes, and the collection is filled later from a pool thread.
        /// </summary>
        public void LoadAttachments()
        {
            Task task = Task.Run(() =>
            {
                // The clear and the reading run under the lock the bindings take, so a reload
                // never appends to stale paths, nor to those of another reload.
                lock (lockObject)
                {
                    attachmentCollection.Clear();
                    string attach = noteEntity.Attachments;
                    if (!string.IsNullOrWhiteSpace(attach))
                    {
                        // The attachment string holds file names joined by Constants.Separator,
                        // which must be a single character for char.Parse to succeed. For example,
                        // two names joined by it split back into two entries.
                        string[] names = attach.Split(char.Parse(Constants.Separator));
                        foreach (string name in names)
                        {
                            string path = AttachmentHelper.GetAttachment(noteEntity, name);
                            // Names whose file no longer exists on disk are skipped, so the
                            // collection can be shorter than the stored list.
                            if (File.Exists(path))
                            {
                                attachmentCollection.Add(path);
                            }
                        }
                    }
                }
            });

            task.ContinueWith((t) => { }, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted);
        }

        /// <summary>
        /// The collection and the entity string change within one lock, so a concurrent reload
        /// cannot see one change without the other.
        /// </summary>
        public void AddAttachment(string path)
        {
            lock (lockObject)
            {
                attachmentCollection.Add(path);
                AttachmentHelper.AppendAttachment(noteEntity, path);
            }
        }

        /// <summary>
        /// The given list becomes the full attachment set. DeleteUnusedAttachments runs first,
        /// while noteEntity.Attachments still holds the old value, and then the string is rebuilt
        /// from the list in order. Nothing here saves the entity.
        /// </summary>
        public void ResetAttachments(List<string> list)
        {
            AttachmentHelper.DeleteUnusedAttachments(noteEntity, list);
            noteEntity.Attachments = string.Empty;

            lock (lockObject)
            {
                attachmentCollection.Clear();
                foreach (string path in list)
                {
                    attachmentCollection.Add(path);
                    AttachmentHelper.AppendAttachment(noteEntity, path);
                }
            }
        }

        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The DateTimeOffset constructor uses the local offset for a Local or Unspecified kind. So
        /// a local 12:00 becomes the matching UTC instant in milliseconds, and CreationDateTime
        /// turns it back into the same local time. The change is saved through NoteManager before
        /// every binding refreshes.
        /// </summary>
        public void UpdateCreationDate(DateTime dateTime)
        {
            noteEntity.CreationDate = new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
            Manager.NoteManager.GetInstance().Update(noteEntity);
            OnPropertyChanged(string.Empty);
        }

        public DateTime CreationDateTime
        {
            get
            {
                // Stored dates are Unix milliseconds, and LocalDateTime shifts them to the
                // machine's time zone for display.
                return DateTimeOffset.FromUnixTimeMilliseconds(noteEntity.CreationDate).LocalDateTime;
            }
        }

        public DateTime ModificationDateTime
        {
            get
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(noteEntity.ModificationDate).LocalDateTime;
            }
        }

        /// <summary>
        /// Creation date only for CREATION; every other sort type falls back to the
        /// modification date.
        /// </summary>
        public long SortedDate
        {
            get
            {
                switch (sortType)
                {
                    case SortType.CREATION:
                        {
                            return noteEntity.CreationDate;
                        }
                    case SortType.MODIFICATION:
                    default:
                        {
                            return noteEntity.ModificationDate;
                        }
                }
            }
        }

        /// <summary>
        /// Derived from the entity on each read, so it follows AddAttachment or ResetAttachments
        /// only after a property change is raised.
        /// </summary>
        public int AttachmentCount
        {
            get
            {
                return AttachmentHelper.GetCount(noteEntity);
            }
        }

        /// <summary>
        /// Shown only for two or more attachments. With one or none it is collapsed.
        /// </summary>
        public Visibility AttachmentCountTagVisibility
        {
            get
            {
                if (AttachmentHelper.GetCount(noteEntity) > 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Starts collapsed.
        /// </summary>
        public Visibility MetadataVisibility
        {
            get
            {
                return metadataVisibility;
            }
            set
            {
                metadataVisibility = value;
                OnPropertyChanged(nameof(MetadataVisibility));
            }
        }

        public string Keywords
        {
            get
            {
                return keywords;
            }
            set
            {
                keywords = value;
                OnPropertyChanged(nameof(Keywords));
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        /// <summary>
        /// Changes what SortedDate returns but raises only SortType. Bindings on SortedDate update
        /// on a later NotifyPropertyChanged, which passes an empty name.
        /// </summary>
        public SortType SortType
        {
            get
            {
                return sortType;
            }
            set
            {
                sortType = value;
                OnPropertyChanged(nameof(SortType));
            }
        }

        public bool EqualsId(long id)
        {
            return NoteEntity.Id == id;
        }

        /// <summary>
        /// A null entity throws. AttachmentCollection may still be empty right after this returns.
        /// </summary>
        public static NoteViewModel Obtain(NoteEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            NoteViewModel noteModel = new NoteViewModel(entity);
            noteModel.LoadAttachments();
            return noteModel;
        }
    }
}
