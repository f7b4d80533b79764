/*
 * Holds a sort type and order and runs note queries with them. Each call builds a new
 * NoteAccessor, so a change to SortType or SortOrder applies from the next query on. Unlike the
 * managers, it is created with new and keeps no cached results.
 */
using AlvoLio.Accessor;
using AlvoLio.Common;
using AlvoLio.Entity;
using System.Collections.Generic;

namespace AlvoLio.Manager
{
    public class QueryManager
    {
        /// <summary>
        /// Starts at the enum's default value, while sortOrder starts descending.
        /// </summary>
        private SortType sortType;
        private SortOrder sortOrder = SortOrder.DESCENDING;

        public QueryManager()
        {
        }

        public SortType SortType
        {
            get
            {
                return sortType;
            }
            set
            {
                sortType = value;
            }
        }

        public SortOrder SortOrder
        {
            get
            {
                return sortOrder;
            }
            set
            {
                sortOrder = value;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only keywords return an empty list without touching the
        /// accessor.
        /// </summary>
        public List<NoteEntity> Query(string keywords)
        {
            if (string.IsNullOrWhiteSpace(keywords))
            {
                return new List<NoteEntity>();
            }

            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.Query(keywords);
        }

        public List<NoteEntity> ListToday()
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.ListToday();
        }

        public List<NoteEntity> ListTrashed()
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.ListTrashed();
        }

        public List<NoteEntity> ListDeleted()
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.ListDeleted();
        }

        public List<NoteEntity> List()
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.List();
        }

        public List<NoteEntity> List(FolderEntity entity)
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.List(entity);
        }

        /// <summary>
        /// Pinned notes come first, then unpinned ones, each part in the order the accessor returns
        /// it. The two lists are joined, not sorted together.
        /// </summary>
        public List<NoteEntity> ListWithPinned(FolderEntity entity)
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            List<NoteEntity> list = accessor.ListPinned(entity);
            list.AddRange(accessor.ListUnpin(entity));
            return list;
        }

        public List<NoteEntity> ListWithAttachments()
        {
            NoteAccessor accessor = new NoteAccessor(sortType, sortOrder);
            return accessor.ListWithAttachments();
        }
    }
}
