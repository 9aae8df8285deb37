using System.Collections.Generic;

namespace Resources.Shared
{
    /// <summary>
    /// One page of a list; CountUnfiltered counts every record, before search and paging.
    /// </summary>
    public class LoadResult<T>
    {
        public int CountUnfiltered { get; set; }

        public List<T> Items { get; set; }
    }
}
