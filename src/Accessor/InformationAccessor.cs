/*
 * Counts notes that are neither trashed nor deleted, either in one folder or across all folders,
 * and returns the count as text. COUNT(*) yields one row even when nothing matches, so index 0
 * then reads "0". Any exception is logged and an empty string is returned, so callers must handle
 * "" as well as digits.
 */
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Entity;
using System;

namespace AlvoLio.Accessor
{
    public class InformationAccessor
    {
        public InformationAccessor()
        {
        }

        public static string GetNoteCount(FolderEntity folderEntity)
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                return helper.ExecuteQuery("SELECT COUNT(*) AS count FROM " + Tables.NOTE + " WHERE trashed = false AND deleted = false AND folderId = " + folderEntity.Id)[0].Get("count");
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

            return string.Empty;
        }

        public static string GetNoteCount()
        {
            DatabaseHelper helper = DatabaseHelper.GetInstance();
            try
            {
                return helper.ExecuteQuery("SELECT COUNT(*) AS count FROM " + Tables.NOTE + " WHERE trashed = false AND deleted = false")[0].Get("count");
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

            return string.Empty;
        }
    }
}
