/*
 * Persists folders through the shared DatabaseHelper and, when a folder is trashed, moves its
 * notes to the trash. Add and Update build SQL text from FolderEntity, quoting Name and Alias
 * through EscapeText and writing flags as 1 or 0. Trash touches two tables in order: it first
 * marks the folder's notes as trashed, then deletes the folder row. Both List overloads sort by
 * the ordered column but handle bad data differently. The unfiltered one lets a parse error
 * escape, while the filtered one logs it and keeps a partly filled entity.
 */
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Entity;
using AlvoLio.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace AlvoLio.Accessor
{
    public class FolderAccessor : DataAccessor
    {
        public FolderAccessor()
            : base()
        {
        }

        /// <summary>
        /// 文件夹
        /// </summary>
        /// <param name="entity"></param>
        public void Add(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            // INSERT OR REPLACE overwrites an existing folder with the same id when id is a unique
            // key, instead of failing.
            sql.Append("INSERT OR REPLACE INTO ").Append(Tables.FOLDER);
            sql.Append(" (id, type, categoryId, ordered, name, alias, pinned, deletable) VALUES (");
            sql.Append(entity.Id).Append(", ");
            sql.Append(entity.Type).Append(", ");
            // CategoryId is written as given; nothing here checks that such a category exists.
            sql.Append(entity.CategoryId).Append(", ");
            sql.Append(entity.Ordered).Append(", ");
            sql.Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Alias)).Append("'").Append(", ");
            sql.Append(entity.Pinned ? 1 : 0).Append(", ");
            sql.Append(entity.Deletable ? 1 : 0).Append(")");

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql.ToString());
            }
            catch (System.Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Rewrites all columns except id for the matching row, categoryId included. Changing
        /// CategoryId therefore changes which List(categoryId) call returns the folder.
        /// </summary>
        public void Update(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("UPDATE ").Append(Tables.FOLDER).Append(" SET ");
            sql.Append("type = ").Append(entity.Type).Append(", ");
            sql.Append("categoryId = ").Append(entity.CategoryId).Append(", ");
            sql.Append("ordered = ").Append(entity.Ordered).Append(", ");
            sql.Append("name = ").Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append("alias = ").Append("'").Append(EscapeText(entity.Alias)).Append("'").Append(", ");
            sql.Append("pinned = ").Append(entity.Pinned ? 1 : 0).Append(", ");
            sql.Append("deletable = ").Append(entity.Deletable ? 1 : 0);
            sql.Append(" WHERE id = ").Append(entity.Id);

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql.ToString());
            }
            catch (System.Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// The folder's notes get trashed set to true and modificationDate set to the current Unix
        /// milliseconds, while deleted is left as it was. Notes not yet deleted then show up in
        /// NoteAccessor.ListTrashed. The folder row itself is deleted outright.
        /// </summary>
        public void Trash(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("UPDATE ").Append(Tables.NOTE).Append(" SET ");
            sql.Append("modificationDate = ").Append(DateTimeOffset.Now.ToUnixTimeMilliseconds()).Append(", ");

            sql.Append("trashed = true");
            sql.Append(" WHERE folderId = ").Append(entity.Id);

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                // The notes update runs first. If it throws, the folder delete below is skipped
                // because both statements share one try block. After success, the trashed notes
                // keep a folderId that points at the removed folder.
                helper.ExecuteNonQuery(sql.ToString());

                helper.ExecuteNonQuery("DELETE FROM " + Tables.FOLDER + " WHERE id = " + entity.Id);
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// There is no try block here. A row whose id, categoryId, ordered or type fails to parse
        /// throws out of the method, and no list is returned.
        /// </summary>
        public List<FolderEntity> List()
        {
            List<FolderEntity> list = new List<FolderEntity>();

            string sql = "SELECT * FROM " + Tables.FOLDER + " ORDER BY ordered ASC";

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql);

            foreach (var item in result)
            {
                // Pinned and Deletable count as true for any stored text other than "0". This is a
                // looser rule than the integer-above-zero test in List(categoryId).
                FolderEntity folder = new FolderEntity()
                {
                    Id = long.Parse(item.Get("id")),                    
                    CategoryId = long.Parse(item.Get("categoryId")),
                    Ordered = long.Parse(item.Get("ordered")),
                    Type = int.Parse(item.Get("type")),
                    Name = item.Get("name"),
                    Alias = item.Get("alias"),
                    Pinned = item.Get("pinned").Equals("0") ? false : true,
                    Deletable = item.Get("deletable").Equals("0") ? false : true
                };

                list.Add(folder);
            }

            return list;
        }

        /// <summary>
        /// Runs the same query filtered by categoryId. A row that fails to parse is logged and
        /// still added, with default values for the failing field and every field after it.
        /// </summary>
        public List<FolderEntity> List(long categoryId)
        {
            List<FolderEntity> list = new List<FolderEntity>();

            string sql = "SELECT * FROM " + Tables.FOLDER + " WHERE categoryId = " + categoryId + " ORDER BY ordered ASC";

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql);

            foreach (var item in result)
            {
                FolderEntity entity = new FolderEntity();
                try
                {
                    entity.Id = long.Parse(item.Get("id"));
                    entity.CategoryId = long.Parse(item.Get("categoryId"));
                    entity.Ordered = long.Parse(item.Get("ordered"));
                    entity.Type = int.Parse(item.Get("type"));
                    entity.Name = item.Get("name");
                    entity.Alias = item.Get("alias");
                    // Here a flag is true only if it parses to an integer above zero.
                    entity.Pinned = int.Parse(item.Get("pinned")) > 0;
                    entity.Deletable = int.Parse(item.Get("deletable")) > 0;
                }
                catch (System.Exception e)
                {
                    Logs.Print(e);
                }

                list.Add(entity);
            }

            return list;
        }
    }
}
