/*
 * HttpClient that takes its base address from HttpClientConfig and asks for JSON responses; a null
 * or relative BaseAddress makes the constructor throw.
 */
using Microsoft.Extensions.Options;
using System.Config;
using System.Net.Http.Headers;

namespace System.Net.Http
{
    public class HttpRestClient : HttpClient
    {
        public HttpRestClient(IOptions<HttpClientConfig> config)
        {
            this.BaseAddress = new Uri(config.Value.BaseAddress);
            this.DefaultRequestHeaders.Accept.Clear();
            this.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }
    }
}
