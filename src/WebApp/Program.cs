/*
 * Builds and runs the web host: Kestrel behind IIS integration, the current directory as content
 * root, Startup for services and pipeline, and Application Insights; Run blocks until shutdown.
 */
using Microsoft.AspNetCore.Hosting;
using System.IO;

namespace WebApp
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var host = new WebHostBuilder()
                .UseKestrel()
                .UseContentRoot(Directory.GetCurrentDirectory())
                .UseIISIntegration()
                .UseStartup<Startup>()
                .UseApplicationInsights()
                .Build();

            host.Run();
        }
    }
}
