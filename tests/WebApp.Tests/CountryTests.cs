/*
 * Drives the web app end to end against the country back-end stub, which runs as a real Kestrel
 * server that the web app reaches over loopback. xUnit builds a new CountryTests for each test, so
 * each test starts with an empty country list. Writes go through Post, which first fetches the
 * blank edit form for an antiforgery token, and Save wraps Post for the edit form and parses the
 * JSON it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebApp.Tests
{
    /// <summary>
    /// Builds the web app from its own Startup, as Program does, without the telemetry.
    /// </summary>
    public class WebAppFactory : WebApplicationFactory<Startup>
    {
        /// <summary>
        /// A bare WebHostBuilder with Startup, so the web app's own Program entry point never runs.
        /// </summary>
        protected override IWebHostBuilder CreateWebHostBuilder()
        {
            return new WebHostBuilder().UseStartup<Startup>();
        }
    }

    /// <summary>
    /// Runs the country jobs through the web app against the back-end stand-in on a loopback port.
    /// </summary>
    public class CountryTests : IDisposable
    {
        /// <summary>
        /// global::Program is the stub's top-level program, so this factory hosts the country back
        /// end.
        /// </summary>
        private readonly WebApplicationFactory<global::Program> backEnd = new WebApplicationFactory<global::Program>();
        private readonly WebAppFactory web = new WebAppFactory();
        private readonly HttpClient client;

        public CountryTests()
        {
            // Port 0 lets the system pick a free port, and StartServer opens a real listener, so
            // the web app's outgoing HttpClient can reach the stub over the network.
            this.backEnd.UseKestrel(0);
            this.backEnd.StartServer();
            // Set before CreateClient, where the factory builds the web host, so the address is
            // already in the environment when that host starts; the double underscore stands for
            // the colon in HttpClient:BaseAddress.
            Environment.SetEnvironmentVariable("HttpClient__BaseAddress", this.backEnd.ClientOptions.BaseAddress.ToString());
            this.client = this.web.CreateClient();
        }

        public void Dispose()
        {
            this.web.Dispose();
            this.backEnd.Dispose();
        }

        private async Task<string> Token()
        {
            // The regex takes the hidden antiforgery field's value; the same GET sets the matching
            // cookie, which the factory's client keeps for the next post.
            var form = await this.client.GetStringAsync("/Country/Edit/0");
            return Regex.Match(form, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        }

        private async Task<HttpResponseMessage> Post(string url, params (string, string)[] fields)
        {
            var form = fields.Append(("__RequestVerificationToken", await this.Token()))
                .Select(field => new KeyValuePair<string, string>(field.Item1, field.Item2));
            return await this.client.PostAsync(url, new FormUrlEncodedContent(form));
        }

        /// <summary>
        /// Code2 and Code3 are the first two and three letters of name, so France gives FR and FRA;
        /// a name shorter than three letters makes Substring throw.
        /// </summary>
        private async Task<JObject> Save(string name, string rowVersion = "", int id = 0, HttpStatusCode status = HttpStatusCode.Created)
        {
            var response = await this.Post("/Country/Edit", ("Id", $"{id}"), ("RowVersion", rowVersion),
                ("Code2", name.Substring(0, 2)), ("Code3", name.Substring(0, 3)), ("Name", name));
            Assert.Equal(status, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task LoadRenamesSortSearchAndPaging()
        {
            foreach (var name in new[] { "Alpha", "Beta", "Gamma", "Delta" })
            {
                await this.Save(name);
            }

            // Only Beta and Delta contain an e, so total is 2; by Name descending they are Delta,
            // Beta, and offset 1 with limit 1 leaves Beta. This holds only if the query reaches
            // the stub as sortBy, sortDirection, skip and take, and the result comes back as total
            // and rows.
            var body = JObject.Parse(await this.client.GetStringAsync(
                "/Country/Load?sort=Name&order=desc&offset=1&limit=1&search=E&searchFields=Name"));

            Assert.Equal(2, (int)body["total"]);
            Assert.Equal(new[] { "Beta" }, body["rows"].Select(row => (string)row["Name"]));
        }

        [Fact]
        public async Task EditOpensBlankExistingOrNotFound()
        {
            var id = (int)(await this.Save("France"))["Resource"]["Id"];

            Assert.Contains("name=\"RowVersion\" value=\"\"", await this.client.GetStringAsync("/Country/Edit/0"));
            Assert.Contains("value=\"France\"", await this.client.GetStringAsync($"/Country/Edit/{id}"));
            var missing = await this.client.GetAsync("/Country/Edit/99");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            // The stub's lookup by id answers 404 with no body, so this message comes from the web
            // app.
            Assert.Contains("Record with id 99 is not found", await missing.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SaveInsertsUpdatesAndReportsConflictsAndErrors()
        {
            var created = (JObject)(await this.Save("France"))["Resource"];
            var id = (int)created["Id"];
            var stale = (string)created["RowVersion"];
            // Here stale is still the stored RowVersion, so the update succeeds and the stub
            // issues a new one.
            var updated = await this.Save("Francia", stale, id, HttpStatusCode.OK);
            Assert.Equal("Francia", (string)updated["Resource"]["Name"]);

            // Now stale is out of date, so the stub answers 409 with the stored record and no
            // errors; all three errors come from the web app.
            var conflict = await this.Save("Frankreich", stale, id, HttpStatusCode.Conflict);
            Assert.Equal(3, conflict["Errors"].Count());
            Assert.Equal("This record is modified by another user", (string)conflict["Errors"][0]["Message"]);
            Assert.Equal((string)updated["Resource"]["RowVersion"], (string)conflict["Resource"]["RowVersion"]);

            var noName = await this.Post("/Country/Edit", ("Id", "0"), ("Code2", "DE"), ("Code3", "DEU"), ("Name", ""));
            var form = await noName.Content.ReadAsStringAsync();
            Assert.Contains("The Name field is required.", form);
            Assert.Contains("value=\"DEU\"", form);

            // The stub checks fields only for emptiness, so the maximum-length message for the
            // four-letter Code3 comes from the web app.
            var longCode = await this.Post("/Country/Edit", ("Id", "0"), ("Code2", "DE"), ("Code3", "DEUT"), ("Name", "Germany"));
            Assert.Contains("maximum length", await longCode.Content.ReadAsStringAsync());
            Assert.Equal(1, (int)JObject.Parse(await this.client.GetStringAsync("/Country/Load?offset=0&limit=10"))["total"]);
        }

        [Fact]
        public async Task DeleteRemovesOrReportsNotFound()
        {
            var id = (int)(await this.Save("France"))["Resource"]["Id"];

            var deleted = await this.Post($"/Country/Delete/{id}");
            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            Assert.Equal("", await deleted.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotFound, (await this.client.GetAsync($"/Country/Edit/{id}")).StatusCode);

            var missing = await this.Post($"/Country/Delete/{id}");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains($"Record with id {id} is not found", await missing.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SaveAndDeleteKeepTheStatusOfAPlainTextError()
        {
            // The replacement server listens on the disposed stub's address, which the web app
            // still calls.
            var address = this.backEnd.ClientOptions.BaseAddress.ToString();
            this.backEnd.Dispose();
            await using var failing = WebApplication.Create();
            failing.Urls.Add(address);
            // Only create answers normally; every other back-end call falls through to a 503 with
            // a plain-text body instead of JSON.
            failing.MapGet("/api/country/create", () => new { });
            failing.MapFallback(context =>
            {
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return context.Response.WriteAsync("Service Unavailable");
            });
            await failing.StartAsync();

            var save = await this.Post("/Country/Edit", ("Id", "0"), ("Code2", "FR"), ("Code3", "FRA"), ("Name", "France"));
            var form = await save.Content.ReadAsStringAsync();
            Assert.Contains("Service Unavailable", form);
            Assert.Contains("value=\"France\"", form);
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await this.Post("/Country/Delete/1")).StatusCode);
        }

        [Fact]
        public async Task RootShowsTheGrid()
        {
            var page = await this.client.GetStringAsync("/");

            Assert.Contains("/Country/Load", page);
            Assert.Contains("__RequestVerificationToken", page);
        }

        [Fact]
        public async Task AboutShowsItsMessage()
        {
            Assert.Contains("Your application description page.", await this.client.GetStringAsync("/Home/About"));
        }

        [Fact]
        public async Task UnreachableBackEndGivesTheErrorPage()
        {
            // With the stub disposed nothing listens on its port, so the load fails inside the web
            // app and its error page comes back with status 500.
            this.backEnd.Dispose();

            var response = await this.client.GetAsync("/Country/Load?offset=0&limit=10");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("An error occurred while processing your request.", await response.Content.ReadAsStringAsync());
        }
    }
}
