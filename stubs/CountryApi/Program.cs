// Stand-in for the real country back end, which is another program and not part of this project.
// It serves the /api/country/ contract that CountryController calls, on an in-memory list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Resources;
using Resources.Shared;

var app = WebApplication.CreateBuilder(args).Build();
var countries = new List<CountryResource>();
var nextId = 1;
var textFields = new[] { "Code2", "Code3", "Name" };

PropertyInfo Field(string name) =>
    typeof(CountryResource).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

ResourceResult<CountryResource> Error(string message)
{
    var result = new ResourceResult<CountryResource>();
    result.Errors.Add(new ValidationError(message));
    return result;
}

IResult Invalid(CountryResource country)
{
    var result = new ResourceResult<CountryResource>(country);
    foreach (var name in textFields.Where(name => string.IsNullOrEmpty((string)Field(name).GetValue(country))))
    {
        result.Errors.Add(new ValidationError($"The {name} field is required.") { MemberName = name });
    }
    return result.Errors.Count > 0 ? Results.BadRequest(result) : null;
}

app.MapGet("/api/country/", (string sortBy, string sortDirection, int skip, int take, string search, string searchFields) =>
{
    lock (countries)
    {
        var fields = string.IsNullOrEmpty(searchFields) ? textFields : searchFields.Split(',');
        IEnumerable<CountryResource> items = countries.Where(country => string.IsNullOrEmpty(search)
            || fields.Any(name => (Field(name)?.GetValue(country)?.ToString() ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)));
        var sortField = string.IsNullOrEmpty(sortBy) ? null : Field(sortBy);
        if (sortField != null)
        {
            items = sortDirection == "desc" ? items.OrderByDescending(sortField.GetValue) : items.OrderBy(sortField.GetValue);
        }
        var matches = items.ToList();
        return new LoadResult<CountryResource> { CountFiltered = matches.Count, Items = matches.Skip(skip).Take(take).ToList() };
    }
});

app.MapGet("/api/country/create", () => new CountryResource());

app.MapGet("/api/country/{id:int}", (int id) =>
{
    lock (countries)
    {
        var country = countries.Find(c => c.Id == id);
        return country == null ? Results.NotFound() : Results.Ok(country);
    }
});

app.MapPost("/api/country/", (CountryResource country) =>
{
    lock (countries)
    {
        var invalid = Invalid(country);
        if (invalid != null) return invalid;
        country.Id = nextId++;
        country.RowVersion = Guid.NewGuid().ToString("N");
        countries.Add(country);
        return Results.Created($"/api/country/{country.Id}", country);
    }
});

app.MapPut("/api/country/", (CountryResource country) =>
{
    lock (countries)
    {
        var index = countries.FindIndex(c => c.Id == country.Id);
        if (index < 0) return Results.NotFound(Error($"Record with id {country.Id} is not found"));
        var invalid = Invalid(country);
        if (invalid != null) return invalid;
        if (country.RowVersion != countries[index].RowVersion) return Results.Conflict(new ResourceResult<CountryResource>(countries[index]));
        country.RowVersion = Guid.NewGuid().ToString("N");
        countries[index] = country;
        return Results.Ok(country);
    }
});

app.MapDelete("/api/country/{id:int}", (int id) =>
{
    lock (countries)
    {
        return countries.RemoveAll(c => c.Id == id) > 0 ? Results.Ok() : Results.NotFound(Error($"Record with id {id} is not found"));
    }
});

app.Run();
