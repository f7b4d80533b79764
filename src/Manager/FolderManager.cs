/*
 * Caches folders by id in a single shared instance loaded from FolderAccessor by Reset. Reset also
 * makes sure the undeletable default folder exists, placed in the default category. Add and Update
 * upsert the cache and then persist, while Delete drops the entry and sends the folder to the
 * trash through the accessor. Lookups return null for unknown ids, except GetWithDefaultFolder,
 * which falls back to a freshly built default folder. CategoryManager.Delete relies on
 * List(category) to find the folders it must remove first.
 */
using AlvoLio.Accessor;
using AlvoLio.Comparer;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Localization;
using System;
using System.Collections.Generic;

namespace AlvoLio.Manager
{
    public class FolderManager
    {
        private readonly SortedDictionary<long, FolderEntity> dictionary = new SortedDictionary<long, FolderEntity>();
        private readonly FolderAccessor accessor = new FolderAccessor();

        private static readonly Lazy<FolderManager> Instance = new Lazy<FolderManager>(() =>
        {
            return new FolderManager();
        });

        private FolderManager()
        {
        }

        /// <summary>
        /// Clear follows accessor.List, so a throwing List leaves the cache as it was. A duplicate
        /// id makes Add throw out of Reset.
        /// </summary>
        public void Reset()
        {
            List<FolderEntity> entities = accessor.List();
            entities.Sort(new FolderEntityComparer());

            dictionary.Clear();
            foreach (FolderEntity entity in entities)
            {
                dictionary.Add(entity.Id, entity);
            }

            // Recreates the default folder and writes it back when the store has none.
            if (!dictionary.ContainsKey(SerializableEntity.DEFAULT_FOLDER_ID))
            {
                FolderEntity entity = GetDefaultFolder();
                dictionary.Add(entity.Id, entity);
                accessor.Add(entity);
            }
        }

        public FolderEntity GetDefaultFolder()
        {
            FolderEntity entity = new FolderEntity(SerializableEntity.DEFAULT_FOLDER_ID)
            {
                CategoryId = SerializableEntity.DEFAULT_CATEGORY_ID,
                Name = Languages.Notes,
                Deletable = false
            };

            return entity;
        }

        /// <summary>
        /// A trashed or deleted note has no folder here, so it yields null even when its FolderId
        /// is cached.
        /// </summary>
        public FolderEntity Get(NoteEntity noteEntity)
        {
            if (!noteEntity.Trashed && !noteEntity.Deleted)
            {
                return Get(noteEntity.FolderId);
            }

            return null;
        }

        public FolderEntity Get(long id)
        {
            if (!dictionary.ContainsKey(id))
            {
                return null;
            }

            return dictionary[id];
        }

        /// <summary>
        /// The fallback is a new object from GetDefaultFolder, not the cached default entry, so
        /// changes made to it do not reach the cache.
        /// </summary>
        public FolderEntity GetWithDefaultFolder(long id)
        {
            if (!dictionary.ContainsKey(id))
            {
                return GetDefaultFolder();
            }

            return dictionary[id];
        }

        public bool Contains(long id)
        {
            return dictionary.ContainsKey(id);
        }

        /// <summary>
        /// Upsert: cache first, then accessor.Add. Errors are logged and swallowed, leaving the
        /// cache changed.
        /// </summary>
        public void Add(FolderEntity folderEntity)
        {
            try
            {
                if (dictionary.ContainsKey(folderEntity.Id))
                {
                    dictionary[folderEntity.Id] = folderEntity;
                }
                else
                {
                    dictionary.Add(folderEntity.Id, folderEntity);
                }

                accessor.Add(folderEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        public void Update(FolderEntity folderEntity)
        {
            try
            {
                if (dictionary.ContainsKey(folderEntity.Id))
                {
                    dictionary[folderEntity.Id] = folderEntity;
                }
                else
                {
                    dictionary.Add(folderEntity.Id, folderEntity);
                }

                accessor.Update(folderEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// The cache forgets the folder while the store only trashes it, so the folder drops out of
        /// List and Get after this call.
        /// </summary>
        public void Delete(FolderEntity folderEntity)
        {
            try
            {
                dictionary.Remove(folderEntity.Id);
                accessor.Trash(folderEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        public void Delete(List<FolderEntity> list)
        {
            foreach (FolderEntity entity in list)
            {
                Delete(entity);
            }
        }

        /// <summary>
        /// Writes only through the accessor, without touching the cache or catching errors. The
        /// cached entry shows the new category only when it is the same object as folderEntity.
        /// </summary>
        public void Move(FolderEntity folderEntity, CategoryEntity categoryEntity)
        {
            folderEntity.CategoryId = categoryEntity.Id;
            accessor.Update(folderEntity);
        }

        public List<FolderEntity> List()
        {
            List<FolderEntity> list = new List<FolderEntity>(dictionary.Values);
            list.Sort(new FolderEntityComparer());
            return list;
        }

        /// <summary>
        /// Linear scan over all cached folders, then sorted with FolderEntityComparer. Returns an
        /// empty list when the category has no folders.
        /// </summary>
        public List<FolderEntity> List(CategoryEntity categoryEntity)
        {
            List<FolderEntity> list = new List<FolderEntity>();
            foreach (FolderEntity folderEntity in dictionary.Values)
            {
                if (folderEntity.CategoryId == categoryEntity.Id)
                {
                    list.Add(folderEntity);
                }
            }

            list.Sort(new FolderEntityComparer());
            return list;
        }

        public static FolderManager GetInstance()
        {
            return Instance.Value;
        }
    }
}
