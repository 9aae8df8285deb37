/*
 * Sets up the site: settings come from appsettings files and environment variables, the HttpClient
 * section feeds HttpRestClient, and MVC serves the controllers with Newtonsoft JSON. The runtime
 * calls ConfigureServices before Configure.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Serialization;
using System.Net.Http;

namespace WebApp
{
    public class Startup
    {
        public Startup(IHostingEnvironment env)
        {
            // Later sources win: appsettings.json is required, the environment file is optional,
            // and environment variables override both.
            var builder = new ConfigurationBuilder()
                .SetBasePath(env.ContentRootPath)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true)
                .AddEnvironmentVariables();
            Configuration = builder.Build();
        }

        public IConfigurationRoot Configuration { get; }
        
        // This method gets called by the runtime. Use this method to add services to the container
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging(logging => logging
                .AddConfiguration(Configuration.GetSection("Logging"))
                .AddConsole()
                .AddDebug());
            services.Configure<System.Config.HttpClientConfig>(Configuration.GetSection("HttpClient"));
            // Each HttpClient resolved from dependency injection is a new HttpRestClient, so every
            // CountryController instance gets its own client.
            services.AddTransient<System.Net.Http.HttpClient, HttpRestClient>();


            // Endpoint routing is off so that UseMvc's route table applies;
            // DefaultContractResolver keeps property names as declared in JSON output instead of
            // camel-casing them.
            services.AddMvc(options => options.EnableEndpointRouting = false).AddNewtonsoftJson(options =>
            options.SerializerSettings.ContractResolver = new DefaultContractResolver());
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env, ILoggerFactory loggerFactory)
        {
            // Development shows detailed exception pages and Browser Link; elsewhere, unhandled
            // exceptions re-execute /Home/Error.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseBrowserLink();
            }
            else
            {
                app.UseExceptionHandler("/Home/Error");
            }

            app.UseStaticFiles();
            app.UseMvc(routes =>
            {
                // Requests with no controller or action land on Country/Index, e.g. / runs
                // CountryController.Index.
                routes.MapRoute(
                    name: "default",
                    template: "{controller=Country}/{action=Index}/{id?}");
            });
        }
    }
}
