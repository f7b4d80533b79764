/*
 * Keeps an in-memory cache of categories keyed by id, loaded from CategoryAccessor by Reset and
 * kept in step by Add, Update and Delete. Those three change the cache first and then persist
 * through the accessor. Callers reach one shared instance through GetInstance, so they all see the
 * same cache. Reset makes sure the undeletable default category exists, creating and storing it
 * when the store lacks it. Deleting a category first deletes its folders through FolderManager,
 * and colors stored as ARGB integers are handed out as HTML color strings.
 */
using AlvoLio.Accessor;
using AlvoLio.Comparer;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Localization;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AlvoLio.Manager
{
    public class CategoryManager
    {
        /// <summary>
        /// Ordered by id only; callers needing display order use List, which re-sorts with
        /// CategoryEntityComparer.
        /// </summary>
        private readonly SortedDictionary<long, CategoryEntity> dictionary = new SortedDictionary<long, CategoryEntity>();
        private readonly CategoryAccessor accessor = new CategoryAccessor();

        /// <summary>
        /// Lazy creates the single instance on the first GetInstance call, and the private
        /// constructor keeps other code from creating more.
        /// </summary>
        private static readonly Lazy<CategoryManager> Instance = new Lazy<CategoryManager>(() => 
        {
            return new CategoryManager();
        });
        
        private CategoryManager()
        {
        }

        /// <summary>
        /// Rebuilds the cache from the store and drops anything not stored. Clear runs only after
        /// accessor.List returns, so a throwing List leaves the old cache as it was.
        /// </summary>
        public void Reset()
        {
            List<CategoryEntity> entities = accessor.List();
            entities.Sort(new CategoryEntityComparer());

            dictionary.Clear();
            foreach (CategoryEntity entity in entities)
            {
                // Dictionary.Add throws on a duplicate id in the loaded list, and Reset has no
                // catch, so the exception reaches the caller with the cache partly filled.
                dictionary.Add(entity.Id, entity);
            }

            // The default category is recreated here and written back whenever the store has none,
            // so later lookups of DEFAULT_CATEGORY_ID always succeed after Reset.
            if(!dictionary.ContainsKey(SerializableEntity.DEFAULT_CATEGORY_ID))
            {
                CategoryEntity entity = GetDefaultCategory();
                dictionary.Add(entity.Id, entity);
                accessor.Add(entity);
            }
        }

        public CategoryEntity GetDefaultCategory()
        {
            CategoryEntity categoryEntity = new CategoryEntity(SerializableEntity.DEFAULT_CATEGORY_ID)
            {
                Name = Languages.Category,
                Color = ColorTranslator.FromHtml(SerializableEntity.DEFAULT_CATEGORY_COLOR).ToArgb(),
                Deletable = false
            };

            return categoryEntity;
        }

        /// <summary>
        /// Upsert: replaces or inserts the cache entry, then asks the accessor to add it. Errors
        /// are logged and swallowed, so the cache can hold the entity even when the accessor
        /// throws.
        /// </summary>
        public void Add(CategoryEntity categoryEntity)
        {
            try
            {
                if (dictionary.ContainsKey(categoryEntity.Id))
                {
                    dictionary[categoryEntity.Id] = categoryEntity;
                }
                else
                {
                    dictionary.Add(categoryEntity.Id, categoryEntity);
                }

                accessor.Add(categoryEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// Same upsert as Add, but it persists through accessor.Update.
        /// </summary>
        public void Update(CategoryEntity categoryEntity)
        {
            try
            {
                if (dictionary.ContainsKey(categoryEntity.Id))
                {
                    dictionary[categoryEntity.Id] = categoryEntity;
                }
                else
                {
                    dictionary.Add(categoryEntity.Id, categoryEntity);
                }

                accessor.Update(categoryEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// Folders go first so none is left pointing at a removed category id. FolderManager.Delete
        /// trashes each one and swallows its own errors.
        /// </summary>
        public void Delete(CategoryEntity categoryEntity)
        {
            try
            {
                FolderManager manager = FolderManager.GetInstance();

                List<FolderEntity> folders = manager.List(categoryEntity);
                foreach (FolderEntity folder in folders)
                {
                    manager.Delete(folder);
                }

                dictionary.Remove(categoryEntity.Id);
                accessor.Delete(categoryEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// Each item's errors are caught inside Delete, so one failure does not stop the rest of
        /// the list.
        /// </summary>
        public void Delete(List<CategoryEntity> list)
        {
            foreach (CategoryEntity entity in list)
            {
                Delete(entity);
            }
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public CategoryEntity Get(long id)
        {
            if (dictionary.ContainsKey(id))
            {
                return dictionary[id];
            }
            return null;
        }

        public bool Contains(long id)
        {
            return dictionary.ContainsKey(id);
        }

        public List<CategoryEntity> List()
        {
            List<CategoryEntity> list = new List<CategoryEntity>(dictionary.Values);
            list.Sort(new CategoryEntityComparer());
            return list;
        }

        /// <summary>
        /// A stored color of 0 counts as unset and yields the default string. Otherwise the ARGB
        /// int becomes an HTML string with alpha dropped, e.g. -65536 (opaque red) gives "#FF0000".
        /// </summary>
        public string GetColor(CategoryEntity categoryEntity)
        {
            if (categoryEntity.Color != 0)
            {
                try
                {
                    return ColorTranslator.ToHtml(Color.FromArgb((int)categoryEntity.Color));
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }
            return SerializableEntity.DEFAULT_CATEGORY_COLOR;
        }

        /// <summary>
        /// A folder whose category is not cached gets the default color.
        /// </summary>
        public string GetColor(FolderEntity folderEntity)
        {
            if (dictionary.ContainsKey(folderEntity.CategoryId))
            {
                CategoryEntity categoryEntity = dictionary[folderEntity.CategoryId];
                return GetColor(categoryEntity);
            }

            return SerializableEntity.DEFAULT_CATEGORY_COLOR;
        }

        public static CategoryManager GetInstance()
        {
            return Instance.Value;
        }
    }
}
