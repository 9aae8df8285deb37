using System.Collections.Generic;

namespace Resources.Shared
{
    /// <summary>
    /// A resource with the errors that a request about it met.
    /// </summary>
    public class ResourceResult<T>
    {
        public ResourceResult()
        {
        }

        public ResourceResult(T resource)
        {
            this.Resource = resource;
        }

        public T Resource { get; set; }

        public List<ValidationError> Errors { get; } = new List<ValidationError>();
    }
}
