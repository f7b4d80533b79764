/*
 * Stores drive entries (URL, account, password, name and two flags) through the shared
 * DatabaseHelper, building each SQL statement as text. All four string fields go through
 * EscapeText and are quoted. The flags are written as 1 or 0 and read back as true when above
 * zero. Write methods log exceptions and return normally, and List leaves out any row that fails
 * to parse.
 */
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Entity;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace AlvoLio.Accessor
{
    public class DriveAccessor : DataAccessor
    {
        public DriveAccessor()
            : base()
        {
        }

        /// <summary>
        /// When id is a unique key, INSERT OR REPLACE lets a call with an existing id overwrite
        /// that row, so Add can re-save a drive.
        /// </summary>
        public void Add(DriveEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("INSERT OR REPLACE INTO ").Append(Tables.DRIVE);
            sql.Append(" (id, url, account, password, name, enabled, deletable) VALUES (");
            sql.Append(entity.Id).Append(",");
            // Null or blank values come out of EscapeText as empty strings, so these columns get
            // '' rather than NULL.
            sql.Append("'").Append(EscapeText(entity.Url)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Account)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Password)).Append("'").Append(", ");
            sql.Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append(entity.Enabled ? 1 : 0).Append(", ");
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
        /// Deletes by id only. An id with no matching row changes nothing and raises no error.
        /// </summary>
        public void Delete(DriveEntity entity)
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery("DELETE FROM " + Tables.DRIVE + " WHERE id = " + entity.Id);
            }
            catch (System.Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Rewrites every column except id for the matching row, so fields that are not meant to
        /// change must still hold their current values in the entity.
        /// </summary>
        public void Update(DriveEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("UPDATE ").Append(Tables.DRIVE).Append(" SET ");
            sql.Append("url = ").Append("'").Append(EscapeText(entity.Url)).Append("'").Append(", ");
            sql.Append("account = ").Append("'").Append(EscapeText(entity.Account)).Append("'").Append(", ");
            sql.Append("password = ").Append("'").Append(EscapeText(entity.Password)).Append("'").Append(", ");
            sql.Append("name = ").Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append("enabled = ").Append(entity.Enabled ? 1 : 0).Append(", ");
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
        /// No ORDER BY is given, so the rows come in whatever order the database returns them.
        /// </summary>
        public List<DriveEntity> List()
        {
            List<DriveEntity> list = new List<DriveEntity>();

            string sql = "SELECT * FROM " + Tables.DRIVE;

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql);

            foreach (var item in result)
            {
                DriveEntity entity = new DriveEntity();
                try
                {
                    entity.Id = long.Parse(item.Get("id"));
                    entity.Name = item.Get("name");
                    entity.Url = item.Get("url");
                    entity.Account = item.Get("account");
                    entity.Password = item.Get("password");
                    
                    entity.Enabled = int.Parse(item.Get("enabled")) > 0;
                    entity.Deletable = int.Parse(item.Get("deletable")) > 0;

                    // The add sits inside the try, so a row with an unparsable id or flag is
                    // logged and left out. CategoryAccessor.List, by contrast, keeps such partial
                    // entities.
                    list.Add(entity);
                }
                catch (System.Exception e)
                {
                    Logs.Print(e);
                }
            }

            return list;
        }
    }
}
