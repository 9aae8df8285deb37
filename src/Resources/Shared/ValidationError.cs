namespace Resources.Shared
{
    /// <summary>
    /// One error of a request; MemberName names the field it belongs to, or is null for the whole record.
    /// </summary>
    public class ValidationError
    {
        public ValidationError(string message)
        {
            this.Message = message;
        }

        public string Message { get; set; }

        public string MemberName { get; set; }
    }
}
