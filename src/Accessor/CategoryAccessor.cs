/*
 * Reads and writes category rows through the shared DatabaseHelper instance by building SQL text
 * from CategoryEntity fields. Text goes through the inherited EscapeText, numbers are appended as
 * they are, and booleans become 1 or 0. Each write catches and logs any exception, so a failed
 * write returns normally with only a log entry. List reads every row back, sorted by the ordered
 * column.
 */
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Entity;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace AlvoLio.Accessor
{
    public class CategoryAccessor : DataAccessor
    {
        /// <summary>
        /// 分类
        /// +
        /// </summary>
        /// <param name="entity"></param>
        public void Add(CategoryEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            // If id is a unique key of the table, INSERT OR REPLACE overwrites an existing
            // category with the same id instead of failing, so Add can also re-save a category.
            sql.Append("INSERT OR REPLACE INTO ").Append(Tables.CATEGORY);
            sql.Append(" (id, type, color, ordered, name, expanded, deletable) VALUES (");
            sql.Append(entity.Id).Append(", ");
            sql.Append(entity.Type).Append(", ");
            sql.Append(entity.Color).Append(", ");
            sql.Append(entity.Ordered).Append(", ");
            // EscapeText doubles any quote inside the name before it is wrapped in single quotes,
            // so Bob's becomes 'Bob''s'. A null or blank name is stored as ''.
            sql.Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append(entity.Expanded ? 1 : 0).Append(", ");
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
        /// Overwrites every column except id for the row whose id matches. If no row matches,
        /// nothing changes and no error is raised.
        /// </summary>
        public void Update(CategoryEntity entity)
        {
            StringBuilder sql = new StringBuilder(1024);
            sql.Append("UPDATE ").Append(Tables.CATEGORY).Append(" SET ");
            sql.Append("type = ").Append(entity.Type).Append(", ");
            sql.Append("color = ").Append(entity.Color).Append(", ");
            sql.Append("ordered = ").Append(entity.Ordered).Append(", ");
            sql.Append("name = ").Append("'").Append(EscapeText(entity.Name)).Append("'").Append(", ");
            sql.Append("expanded = ").Append(entity.Expanded ? 1 : 0).Append(", ");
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
        /// Removes only the category row. Folders whose categoryId points at it are not touched
        /// here.
        /// </summary>
        public void Delete(CategoryEntity categoryEntity)
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                helper.ExecuteNonQuery("DELETE FROM " + Tables.CATEGORY + " WHERE id = " + categoryEntity.Id);
            }
            catch (System.Exception e)
            {
                Logs.Print(e);
            }
        }

        /// <summary>
        /// Rows come back in ascending ordered value, so the ordered column alone fixes their
        /// sequence.
        /// </summary>
        public List<CategoryEntity> List()
        {
            List<CategoryEntity> list = new List<CategoryEntity>();

            string sql = "SELECT * FROM " + Tables.CATEGORY + " ORDER BY ordered ASC";

            List<NameValueCollection> result = DatabaseHelper.GetInstance().ExecuteQuery(sql);

            foreach (var item in result)
            {
                CategoryEntity entity = new CategoryEntity();
                // If a column fails to parse, that field and the ones after it keep their
                // defaults, and the half-filled entity is still added below. The list therefore
                // has one entry per row.
                try
                {
                    entity.Id = long.Parse(item.Get("id"));
                    entity.Type = long.Parse(item.Get("type"));
                    entity.Color = long.Parse(item.Get("color"));
                    entity.Ordered = long.Parse(item.Get("ordered"));
                    entity.Name = item.Get("name");
                    // Flags are stored as integers, and any value above zero reads back as true,
                    // which matches the 1 and 0 written by Add and Update.
                    entity.Expanded = int.Parse(item.Get("expanded")) > 0;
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
