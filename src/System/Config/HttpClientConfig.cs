/*
 * Settings bound from the HttpClient configuration section for the back-end API client.
 */
namespace System.Config
{
    public class HttpClientConfig
    {
        public string BaseAddress { get; set; }
        public string UserId { get; set; }
        public string UserPassword { get; set; }
    }

}
