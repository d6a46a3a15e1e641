// Stand-in for the galreRia API server (it can't be had here): the three plug-ins' user, source
// list and upload endpoints. Users, tokens, teams and first sources come from data.json beside it;
// sources created or updated are kept in memory and each uploaded zip is written under the
// Uploads folder (setting "Uploads", default "uploads" beside it), as Uploads/company/slug/model.zip.
// Start: dotnet ApiServer.dll --urls http://127.0.0.1:5080 [--Uploads DIR]
using System.IO.Compression;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var json = new JsonSerializerOptions { PropertyNamingPolicy = null };
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), json);
var uploads = app.Configuration["Uploads"] ?? Path.Combine(AppContext.BaseDirectory, "uploads");
string[] parts = { "civil", "navisworks", "revit" };

IResult Error(int status, string message) => Results.Json(new { Message = message }, json, statusCode: status);

User SignedIn(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    var token = header.StartsWith("Bearer ") ? header.Substring(7) : null;
    return data.Users.FirstOrDefault(u => u.Token == token);
}

app.MapGet("/api/{part}/user", (string part, HttpRequest request) =>
{
    if (!parts.Contains(part)) return Error(404, $"Unknown plug-in {part}.");
    var user = SignedIn(request);
    if (user == null) return Error(401, "Invalid access token.");
    return Results.Json(new { user.CompanySlug, user.CompanyName, user.Teams, user.IsTeam }, json);
});

app.MapGet("/api/{part}/sources", (string part, HttpRequest request) =>
{
    if (!parts.Contains(part)) return Error(404, $"Unknown plug-in {part}.");
    var user = SignedIn(request);
    if (user == null) return Error(401, "Invalid access token.");
    lock (data)
    {
        return Results.Json(new { Slugs = data.Sources.Where(s => s.CompanySlug == user.CompanySlug).ToList() }, json);
    }
});

app.MapPost("/api/{part}/sources", async (string part, HttpRequest request) =>
{
    if (!parts.Contains(part)) return Error(404, $"Unknown plug-in {part}.");
    var user = SignedIn(request);
    if (user == null) return Error(401, "Invalid access token.");
    if (!request.HasFormContentType) return Error(400, "Expected a multipart form.");

    var form = await request.ReadFormAsync();
    var slug = form["sourceSlug"].ToString();
    if (string.IsNullOrWhiteSpace(slug)) return Error(400, "The data source slug is missing.");

    var teamSlug = form.ContainsKey("teamSlug") ? form["teamSlug"].ToString() : null;
    if (teamSlug != null && user.Teams.All(t => t.Slug != teamSlug))
        return Error(400, $"Team {teamSlug} is not one of your teams.");

    if (!int.TryParse(form["crs"], out var crs) || !int.TryParse(form["datum"], out var datum) ||
        !bool.TryParse(form["isLocalCrs"], out var isLocalCrs) || !int.TryParse(form["scope"], out var scope))
        return Error(400, "crs, datum, isLocalCrs and scope must be given.");

    var file = form.Files["file"];
    if (file == null) return Error(400, "The model file is missing.");
    using var upload = new MemoryStream();
    await file.CopyToAsync(upload);
    try
    {
        using var zip = new ZipArchive(new MemoryStream(upload.ToArray()), ZipArchiveMode.Read);
        if (zip.Entries.Count(e => e.Name.Length > 0) != 1) return Error(400, "The zip must hold exactly one model.");
    }
    catch (InvalidDataException)
    {
        return Error(400, "The uploaded file is not a zip.");
    }

    lock (data)
    {
        var source = data.Sources.FirstOrDefault(s => s.CompanySlug == user.CompanySlug && s.Slug == slug);
        if (source == null)
        {
            // A source created without a type holds a BIM model, as the Navisworks and Revit parts send.
            source = new Source { CompanySlug = user.CompanySlug, Slug = slug, DataSourceType = 7 };
            data.Sources.Add(source);
        }

        source.Crs = crs;
        source.Datum = datum;
        source.IsLocalCrs = isLocalCrs;
        source.Scope = scope;
        source.TeamSlug = teamSlug;
        source.ModelName = form["modelName"].ToString();
        if (int.TryParse(form["dataSourceType"], out var dataSourceType)) source.DataSourceType = dataSourceType;

        var folder = Path.Combine(uploads, user.CompanySlug, slug);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "model.zip"), upload.ToArray());
        return Results.Json(source, json);
    }
});

app.Run();

class Data
{
    public List<User> Users { get; set; } = new();
    public List<Source> Sources { get; set; } = new();
}

class User
{
    public string Token { get; set; }
    public string CompanySlug { get; set; }
    public string CompanyName { get; set; }
    public bool IsTeam { get; set; }
    public List<Team> Teams { get; set; } = new();
}

class Team
{
    public string Slug { get; set; }
    public string Name { get; set; }
}

class Source
{
    public string CompanySlug { get; set; }
    public string Slug { get; set; }
    public int? Crs { get; set; }
    public int Datum { get; set; }
    public bool IsLocalCrs { get; set; }
    public int DataSourceType { get; set; }
    public int Scope { get; set; }
    public string TeamSlug { get; set; }
    public string ModelName { get; set; }
}
