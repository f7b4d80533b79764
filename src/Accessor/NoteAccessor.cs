/*
 * Stores and queries notes through the shared DatabaseHelper, building SQL text from NoteEntity
 * fields and turning result rows back into entities in Convert. A note is in one of three states
 * held in two flags: live (trashed and deleted both false), in the trash (trashed true), or
 * emptied (both true). Only Delete removes a row. Every list query ends with the clause from
 * BuildOrder, so SortType and SortOrder must be set before listing. Writes log exceptions and
 * return normally.
 */
using AlvoLio.Common;
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Entity;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace AlvoLio.Accessor
{
    public class NoteAccessor : DataAccessor
    {
        #region -
        /// <summary>
        /// Left unset, this field holds CREATION, the enum's first member, so the parameterless
        /// constructor sorts by creation date.
        /// </summary>
        private SortType sortType;

        public SortType SortType
        {
            get { return sortType; }
            set { sortType = value; }
        }

        /// <summary>
        /// Descending by default, so the newest notes come first.
        /// </summary>
        private SortOrder sortOrder = SortOrder.DESCENDING;

        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; }
        }
        #endregion

        public NoteAccessor()
            : base()
        { }

        public NoteAccessor(SortType type, SortOrder order)
        {
            this.SortType = type;
            this.SortOrder = order;
        }

        /// <summary>
        /// Returns a clause that starts with a space, so it can be appended straight after a WHERE
        /// condition. Any SortType other than CREATION sorts by modificationDate, and any SortOrder
        /// other than ASCENDING gives DESC. Example: MODIFICATION with ASCENDING yields " ORDER BY
        /// modificationDate ASC".
        /// </summary>
        public string BuildOrder()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append(" ORDER BY ").Append(SortType == SortType.CREATION ? "creationDate" : "modificationDate").Append(" ").Append(SortOrder == SortOrder.ASCENDING ? "ASC" : "DESC");

            return sql.ToString();
        }

        public void Add(NoteEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            // INSERT OR REPLACE overwrites a note with the same id when id is a unique key, so Add
            // can also save edits.
            sql.Append("INSERT OR REPLACE INTO ").Append(Tables.NOTE);
            sql.Append(" (id, type, folderId, creationDate, modificationDate, styles, text, attachments, entityTag, editedDevice, pinned, trashed, deleted) VALUES (");
            sql.Append(entity.Id).Append(", ");
            sql.Append(entity.Type).Append(", ");
            sql.Append(entity.FolderId).Append(", ");
            // Dates are appended as plain integers. ListToday compares creationDate against Unix
            // milliseconds, so CreationDate must be in that unit for a note to be found there.
            sql.Append(entity.CreationDate).Append(", ");
            sql.Append(entity.ModificationDate).Append(", ");
            // The five text columns pass through EscapeText, so null or blank values are stored as
            // ''. ListWithAttachments relies on that empty value to tell which notes have no
            // attachments.
            sql.Append("'").Append(EscapeText(entity.Styles)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Text)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Attachments)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.EntityTag)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.EditedDevice)).Append("'").Append(", ");
            sql.Append(entity.Pinned ? 1 : 0).Append(", ");
            sql.Append(entity.Trashed ? 1 : 0).Append(", ");
            sql.Append(entity.Deleted ? 1 : 0).Append(")");

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql.ToString());
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Overwrites every column except id, so the entity must carry the current values of any
        /// fields that are not meant to change.
        /// </summary>
        public void Update(NoteEntity entity)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE ").Append(Tables.NOTE).Append(" SET ");
            sql.Append("type = ").Append(entity.Type).Append(", ");
            sql.Append("folderId = ").Append(entity.FolderId).Append(", ");
            sql.Append("creationDate = ").Append(entity.CreationDate).Append(", ");
            sql.Append("modificationDate = ").Append(entity.ModificationDate).Append(", ");
            sql.Append("styles = ").Append("'").Append(EscapeText(entity.Styles)).Append("'").Append(", ");
            sql.Append("text = ").Append("'").Append(EscapeText(entity.Text)).Append("'").Append(", ");
            sql.Append("attachments = ").Append("'").Append(EscapeText(entity.Attachments)).Append("'").Append(", ");
            sql.Append("entityTag = ").Append("'").Append(EscapeText(entity.EntityTag)).Append("'").Append(", ");
            sql.Append("editedDevice = ").Append("'").Append(EscapeText(entity.EditedDevice)).Append("'").Append(", ");
            sql.Append("pinned = ").Append(entity.Pinned ? 1 : 0).Append(", ");
            sql.Append("trashed = ").Append(entity.Trashed ? 1 : 0).Append(", ");
            sql.Append("deleted = ").Append(entity.Deleted ? 1 : 0);
            sql.Append(" WHERE id = ").Append(entity.Id);

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql.ToString());
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Removes the row for good, unlike EmptyTrash, which only sets the deleted flag.
        /// </summary>
        public void Delete(NoteEntity entity)
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery("DELETE FROM " + Tables.NOTE + " WHERE id = " + entity.Id);
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Lists all live notes, meaning those with trashed and deleted both false.
        /// </summary>
        public List<NoteEntity> List()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        public List<NoteEntity> List(long folderId)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND folderId = ").Append(folderId).Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        public List<NoteEntity> ListPinned(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder();
            // Returns only live, pinned notes of the folder. ListUnpin gives the complement, so
            // with flags stored as 1 or 0 the two together cover List(folder).
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND pinned = true" + " AND folderId = ").Append(entity.Id).Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        public List<NoteEntity> ListUnpin(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND pinned = false" + " AND folderId = ").Append(entity.Id).Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        /// <summary>
        /// Runs the same query as List(long), using the folder's Id.
        /// </summary>
        public List<NoteEntity> List(FolderEntity entity)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND folderId = ").Append(entity.Id).Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        public List<NoteEntity> ListToday()
        {
            // DateTime.Today is local midnight, and the DateTimeOffset takes the local offset, so
            // the range covers the local calendar day expressed in Unix milliseconds.
            DateTimeOffset fromDate = new DateTimeOffset(DateTime.Today);
            DateTimeOffset toDate = new DateTimeOffset(DateTime.Today.AddDays(1));

            StringBuilder sql = new StringBuilder();
            // BETWEEN includes both ends, so a note created exactly at the next midnight also
            // counts as today.
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND creationDate BETWEEN '").Append(fromDate.ToUnixTimeMilliseconds()).Append("' AND '").Append(toDate.ToUnixTimeMilliseconds()).Append("'").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        /// <summary>
        /// Returns notes in the trash that have not yet been emptied. FolderAccessor.Trash adds
        /// notes to this set, and EmptyTrash moves all of them out of it.
        /// </summary>
        public List<NoteEntity> ListTrashed()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = true AND deleted = false").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        /// <summary>
        /// Returns notes already emptied from the trash. They stay in the table until Delete
        /// removes them.
        /// </summary>
        public List<NoteEntity> ListDeleted()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = true AND deleted = true").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        public List<NoteEntity> ListWithAttachments()
        {
            StringBuilder sql = new StringBuilder();
            // Leaves out notes whose attachments column holds the empty string that Add and Update
            // write for blank values.
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND attachments IS NOT ''").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        /// <summary>
        /// Moves every trashed, not yet deleted note to the emptied state and stamps
        /// modificationDate with the current Unix milliseconds. Setting trashed again keeps it
        /// true, so these rows then match ListDeleted and no longer match ListTrashed.
        /// </summary>
        public void EmptyTrash()
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("UPDATE ").Append(Tables.NOTE).Append(" SET ");
            sql.Append("modificationDate = ").Append(DateTimeOffset.Now.ToUnixTimeMilliseconds()).Append(", ");
            sql.Append("trashed = true").Append(", ");
            sql.Append("deleted = true");
            sql.Append(" WHERE trashed = true AND deleted = false");

            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery(sql.ToString());
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
        }

        public List<NoteEntity> Query(string keywords)
        {
            StringBuilder sql = new StringBuilder();
            // Keywords go through EscapeKeywords, whose '/' escapes match the ESCAPE '/' clause
            // here, and are wrapped in % so they can match anywhere in the text. Example: 100%
            // becomes LIKE '%100/%%', which finds text containing "100%". Null or blank keywords
            // become '', and '%%' then matches every live note with non-null text.
            sql.Append("SELECT * FROM ").Append(Tables.NOTE).Append(" WHERE trashed = false AND deleted = false AND text LIKE '%").Append(EscapeKeywords(keywords)).Append("%' ESCAPE '/'").Append(BuildOrder());

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql.ToString());

            return Convert(result);
        }

        /// <summary>
        /// Maps each result row to a NoteEntity. A parse failure is logged, the failing field and
        /// those after it keep their defaults, and the entity is still added, so the output has one
        /// entry per row.
        /// </summary>
        private List<NoteEntity> Convert(List<NameValueCollection> result)
        {
            List<NoteEntity> list = new List<NoteEntity>();

            foreach (var item in result)
            {
                NoteEntity entity = new NoteEntity();
                try
                {
                    entity.Id = long.Parse(item.Get("id"));
                    entity.FolderId = long.Parse(item.Get("folderId"));
                    entity.CreationDate = long.Parse(item.Get("creationDate"));
                    entity.ModificationDate = long.Parse(item.Get("modificationDate"));
                    entity.Type = int.Parse(item.Get("type"));
                    entity.Styles = item.Get("styles");
                    entity.Text = item.Get("text");
                    entity.Attachments = item.Get("attachments");
                    entity.EditedDevice = item.Get("editedDevice");
                    entity.EntityTag = item.Get("entityTag");
                    // Each flag reads as true only when the stored integer is above zero.
                    entity.Pinned = int.Parse(item.Get("pinned")) > 0;
                    entity.Trashed = int.Parse(item.Get("trashed")) > 0;
                    entity.Deleted = int.Parse(item.Get("deleted")) > 0;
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
