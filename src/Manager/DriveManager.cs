/*
 * Caches drive entries by id in a single shared instance, loaded from DriveAccessor by Reset. Add,
 * Update and Delete change the cache first and then write through the accessor, logging and
 * swallowing any exception. Unlike the category and folder caches, no default entry is created.
 * List returns entries in ascending id order.
 */
using AlvoLio.Accessor;
using AlvoLio.Entity;
using AlvoLio.Debug;
using System;
using System.Collections.Generic;

namespace AlvoLio.Manager
{
    public class DriveManager
    {
        private static readonly Lazy<DriveManager> Instance = new Lazy<DriveManager>(() => 
        {
            return new DriveManager();
        });

        private readonly DriveAccessor accessor = new DriveAccessor();
        private readonly SortedDictionary<long, DriveEntity> dictionary = new SortedDictionary<long, DriveEntity>();

        private DriveManager()
        {
        }

        /// <summary>
        /// Clear runs only after accessor.List returns. A duplicate id in the loaded list makes Add
        /// throw out of Reset with the cache partly filled.
        /// </summary>
        public void Reset()
        {
            List<DriveEntity> entities = accessor.List();
            dictionary.Clear();
            foreach (DriveEntity entity in entities)
            {
                dictionary.Add(entity.Id, entity);
            }
        }

        /// <summary>
        /// Upsert into the cache, then persist. The cache keeps the entity even if the accessor
        /// throws.
        /// </summary>
        public void Add(DriveEntity driveEntity)
        {
            try
            {
                if (dictionary.ContainsKey(driveEntity.Id))
                {
                    dictionary[driveEntity.Id] = driveEntity;
                }
                else
                {
                    dictionary.Add(driveEntity.Id, driveEntity);
                }

                accessor.Add(driveEntity);
            }
            catch(Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// Same upsert as Add, persisted through accessor.Update.
        /// </summary>
        public void Update(DriveEntity driveEntity)
        {
            try
            {
                if (dictionary.ContainsKey(driveEntity.Id))
                {
                    dictionary[driveEntity.Id] = driveEntity;
                }
                else
                {
                    dictionary.Add(driveEntity.Id, driveEntity);
                }

                accessor.Update(driveEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        /// <summary>
        /// Removes the drive outright through accessor.Delete; an id not in the cache leaves the
        /// cache unchanged.
        /// </summary>
        public void Delete(DriveEntity driveEntity)
        {
            try
            {
                dictionary.Remove(driveEntity.Id);
                accessor.Delete(driveEntity);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        public List<DriveEntity> List()
        {
            return new List<DriveEntity>(dictionary.Values);
        }

        public static DriveManager GetInstance()
        {
            return Instance.Value;
        }
    }
}
