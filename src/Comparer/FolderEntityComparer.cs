using AlvoLio.Entity;
using System.Collections.Generic;

namespace AlvoLio.Comparer
{
    /// <summary>
    /// Orders by Ordered, then by Id, so that the sort is the same on every run.
    /// </summary>
    public class FolderEntityComparer : IComparer<FolderEntity>
    {
        public int Compare(FolderEntity x, FolderEntity y)
        {
            int result = x.Ordered.CompareTo(y.Ordered);
            return result != 0 ? result : x.Id.CompareTo(y.Id);
        }
    }
}
