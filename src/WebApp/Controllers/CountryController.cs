/*
 * Serves the country screens by calling a back-end REST API at /api/country/ through the injected
 * HttpClient. Load turns paging, sort and search arguments into a query string and returns total
 * and rows as JSON, and the Edit GET fetches one record as the Edit partial view, or calls the
 * create endpoint for id 0. The Edit POST maps the form to CountryResource and posts or puts it
 * according to RowVersion, and Delete forwards a delete. Failure bodies go through ReadResult and
 * come back with the back end's status code.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Models;
using Models.Mappings;
using Newtonsoft.Json;
using Resources;
using Resources.Shared;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.AspNetCore.WebUtilities;
using System.Globalization;

namespace WebApp.Controllers
{
    public class CountryController : Controller
    {
        private readonly IMapper mapper;
        /// <summary>
        /// Ids and create are appended to this string, so the trailing slash is the separator, e.g.
        /// id 7 gives /api/country/7; the leading slash resolves it from the host root of the
        /// client's base address, replacing any path there.
        /// </summary>
        private readonly string apiUrl = "/api/country/";
        private HttpClient apiClient;

        public CountryController(HttpClient client)
        {
            this.apiClient = client;
            // A mapper is built per controller instance from the AutoMapper profiles in the
            // assembly that holds CountryMapping, rather than taken from dependency injection.
            var config = new MapperConfiguration(cfg =>
            {
                cfg.AddProfiles(new[] { typeof(CountryMapping).GetTypeInfo().Assembly });
            });
            mapper = config.CreateMapper();
        }

        
        public IActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// Arguments are renamed to the API's names, e.g. offset 20 and limit 10 become skip=20 and
        /// take=10; null strings are sent as empty values, so all six keys reach the API.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Load(string sort, string order, int offset, int limit, string search, string searchFields)
        {
            var query = new Dictionary<string, string>()
                       {
                           { "sortBy", sort ?? "" },
                           { "sortDirection", order ?? "" },
                           { "skip", offset.ToString() },
                           { "take", limit.ToString() },
                           { "search", search ?? "" },
                           { "searchFields", searchFields ?? "" }
                       };

            // The address joins BaseAddress and apiUrl, and UriBuilder sets the query string;
            // AddQueryString URL-encodes every key and value.
            var uri = new UriBuilder(new Uri(this.apiClient.BaseAddress, this.apiUrl))
            {
                Query = QueryHelpers.AddQueryString("", query)
            };

            using (var httpResponse = await this.apiClient.GetAsync(uri.Uri))
            {
                var actionResponse = await httpResponse.Content.ReadAsStringAsync();
                var response = JsonConvert.DeserializeObject<LoadResult<CountryResource>>(actionResponse);
                // Only the total and rows fields are returned. total is CountFiltered from the
                // back end, the records that match the search, so the pager fits the rows.
                var returnValue = new
                {
                    total = response.CountFiltered,
                    rows = response.Items
                };
                return Json(returnValue);
            }
        }


        [HttpGet]
        public async Task<IActionResult> Edit(int id)
        {
            // Id 0 asks the create endpoint instead of a record: 0 gives /api/country/create, and
            // 7 gives /api/country/7.
            var url = this.apiUrl + (id == 0 ? "create" : $"{id}");
            using (var httpResponse = await this.apiClient.GetAsync(url))
            {
                var response = await httpResponse.Content.ReadAsStringAsync();
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var model = JsonConvert.DeserializeObject<CountryResource>(response);
                    var uiModel = mapper.Map<CountryModel>(model);
                    return PartialView("Edit", uiModel);
                }
                else
                {
                    // Any status but OK is passed through with a ResourceResult body; only a 404
                    // gets a message added, which names the id.
                    var result = new ResourceResult<CountryResource>();
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                        result.Errors.Add(new ValidationError($"Record with id {id} is not found"));
                    return StatusCode(httpResponse.StatusCode.ToInt32(0), result);
                }
            }
        }

        /// <summary>
        /// Matches the signature of PutAsync and PostAsync, so the Edit POST picks one and calls it
        /// the same way.
        /// </summary>
        private delegate Task<HttpResponseMessage> Upsert(string requestUri, HttpContent content);

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit([FromForm] CountryModel model)
        {
            // Check Client validation.
            if (!ModelState.IsValid) return PartialView();

            // -- Mapping -------->
            //   UI Model  --> API Model --> EF Model
            var apiModel = mapper.Map<CountryResource>(model);
            // <--------------------

            var output = JsonConvert.SerializeObject(apiModel);

            using (var content = new StringContent(output, Encoding.UTF8, "application/json"))
            {

                // RowVersion chooses the verb: POST when IsNullOrEmpty holds for it, otherwise
                // PUT; both send the same JSON body to apiUrl.
                Upsert httpMethod = apiClient.PutAsync;
                if (model.RowVersion.IsNullOrEmpty()) httpMethod = apiClient.PostAsync;

                // Update record and return updated result with httpStatus
                using (var httpResponse = await httpMethod(apiUrl, content))
                {
                    // Starts from the submitted data. Each branch below then replaces either
                    // Resource or, for a readable error body, the whole result.
                    var result = new ResourceResult<CountryResource>(apiModel);
                    var stringResult = await httpResponse.Content.ReadAsStringAsync();

                    // If update success
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK 
                        || httpResponse.StatusCode == System.Net.HttpStatusCode.Created)
                    {
                        result.Resource = JsonConvert.DeserializeObject<CountryResource>(stringResult);
                    }
                    // If update failed with Validation Errors
                    else
                    {
                        // Error bodies are read as ResourceResult, so their errors and member
                        // names can reach the form. An empty or non-JSON body keeps the submitted
                        // data, with the status as its error.
                        var errorResult = ReadResult(stringResult);
                        if (errorResult != null) result = errorResult;
                        else result.Errors.Add(new ValidationError(httpResponse.ReasonPhrase));
                    }

                    // If Conflict occured add errors record
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        // Conflict replaces whatever errors came back with three fixed messages,
                        // while Resource stays as parsed from the body, or as the submitted data
                        // if the body was unreadable.
                        result.Errors.Clear();
                        result.Errors.Add(new ValidationError("This record is modified by another user"));
                        result.Errors.Add(new ValidationError("Your work is not saved and replaced with new content"));
                        result.Errors.Add(new ValidationError("Please review the new content and if required edit and save again"));
                    }

                    // OK, Created and Conflict return the result with the back end's status code;
                    // any other status re-renders the form with the errors in ModelState.
                    if (httpResponse.StatusCode.IsInSet(
                                     System.Net.HttpStatusCode.OK,
                                     System.Net.HttpStatusCode.Created,
                                     System.Net.HttpStatusCode.Conflict
                                 )
                       )
                        return StatusCode(httpResponse.StatusCode.ToInt32(0), result);
                    else
                    {
                        // Else Set Model ValidationErrors & Model States
                        foreach (var error in result.Errors)
                        {
                            // Errors without a member name go under the empty key, which holds the
                            // model-level errors a validation summary shows.
                            ModelState.AddModelError(error.MemberName ?? "", error.Message);
                        }

                        // Each public instance property is written back into ModelState with its
                        // invariant-culture text, so the re-rendered form shows the submitted
                        // values; e.g. Id 0 becomes "0" and a null Name becomes "".
                        var type = model.GetType();
                        var typeInfo = type.GetTypeInfo();

                        var properties = typeInfo.GetProperties(
                                            BindingFlags.Instance | BindingFlags.Public
                                        );

                        foreach (var prop in properties)
                        {
                            var prevValue = prop.GetValue(model);
                            var formattedValue = (prevValue == null)
                                                    ? ""
                                                    : Convert.ToString(prevValue, CultureInfo.InvariantCulture);

                            ModelState.SetModelValue(prop.Name, prevValue, formattedValue);
                        }
                        
                        // With no name given, the action's own view, Edit, is rendered with no
                        // model, so the form takes its values from ModelState.
                        return PartialView();
                    }
                }
            }
        }

        /// <summary>
        /// The antiforgery check rejects posts without a valid token before the API is called.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(int id)
        {
            var url = this.apiUrl + $"{id}";
            using (var httpResponse = await this.apiClient.DeleteAsync(url))
            {
                var stringResult = await httpResponse.Content.ReadAsStringAsync();
                // A non-OK body is read as ResourceResult, or null when it isn't one, and returned
                // with the back end's status. OK returns an empty response.
                if (httpResponse.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    var result = ReadResult(stringResult);
                    return StatusCode(httpResponse.StatusCode.ToInt32(0), result);
                }
                else
                {
                    return Content(null);
                }
            }
        }

        /// <summary>
        /// Reads a back-end error body as ResourceResult, or null when it is empty or not JSON, such
        /// as a server's error page.
        /// </summary>
        private static ResourceResult<CountryResource> ReadResult(string body)
        {
            try
            {
                // An empty body yields null without throwing; text that is not JSON, or JSON of
                // the wrong shape such as an array, throws a JsonException subclass and also ends
                // as null.
                return JsonConvert.DeserializeObject<ResourceResult<CountryResource>>(body);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
