using System.Collections.Generic;

namespace Resources.Shared
{
    /// <summary>
    /// One page of a list; CountFiltered counts the records that match the search, before paging.
    /// </summary>
    public class LoadResult<T>
    {
        public int CountFiltered { get; set; }

        public List<T> Items { get; set; }
    }
}
