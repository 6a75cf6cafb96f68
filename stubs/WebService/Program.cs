// Stand-in for the cloud service that GlassHouseClientServiceClient (GlassHouseClient) calls and
// for the fixed hosts the add-ins download files from; it also relays live-link channel events.
// Written from the client's calls. Serves HTTPS on port 443 and HTTP on port 80 of loopback, for
// any host name; stubs/setup-hosts.sh makes the certificate and points the code's host names here.
// State: data/data.json (users, projects, disciplines, models, property sets, journal views and
// entries, changes, links, creation tasks) as copied beside the built program, which rewrites that
// copy and stores uploads beside it.
// Run (as root, after stubs/setup-hosts.sh): dotnet run --project stubs/WebService
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.FileProviders;

var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
var dataFile = Path.Combine(dataDir, "data.json");
var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
var gate = new SemaphoreSlim(1);
var events = new List<JsonObject>();
var published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    var cert = X509Certificate2.CreateFromPemFile("/usr/local/share/ca-certificates/stubs-webservice.crt", "/etc/ssl/private/stubs-webservice.key");
    kestrel.ListenLocalhost(443, listen => listen.UseHttps(cert));
    kestrel.ListenLocalhost(80);
});
var app = builder.Build();

// Plain files of the fixed download hosts (config CSVs, shared parameter files, the installer).
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(dataDir, "files")), ServeUnknownFileTypes = true });

// One request at a time on the data (uploads and channels do not touch it); every API call but
// sign-in needs a user's key.
app.Use(async (ctx, next) =>
{
    if (ctx.Request.Path.StartsWithSegments("/channels") || ctx.Request.Path.StartsWithSegments("/uploads")) { await next(); return; }
    await gate.WaitAsync();
    try
    {
        var path = ctx.Request.Path.Value;
        if (path.StartsWith("/api/") && !path.EndsWith("/users/sign_in.json") && User(ctx) == null)
            await Fail(ctx, 401, "Invalid access-token.");
        else
            await next();
    }
    finally { gate.Release(); }
});

var api = app.MapGroup("/api/{version}");
var project = api.MapGroup("/projects/{pid}");

api.MapPost("/users/sign_in.json", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    string email = form["email"], password = form["password"];
    var user = Table("users").Select(n => n.AsObject()).FirstOrDefault(u => (string)u["email"] == email && (string)u["password"] == password);
    await (user == null ? Fail(ctx, 401, "Invalid email or password.")
        : Json(ctx, new JsonObject { ["user"] = new JsonObject { ["id"] = (string)user["id"], ["email"] = email } }));
});

api.MapGet("/products_info/version_check.json", (HttpContext ctx, string product) =>
    Json(ctx, new JsonObject { ["product"] = Table("products").FirstOrDefault(p => (string)p["product"] == product)?.DeepClone() }));

api.MapGet("/projects.json", (HttpContext ctx) =>
{
    var user = (string)User(ctx)["id"];
    var projects = Table("projects").Select(n => n.AsObject()).ToList();
    return Json(ctx, new JsonObject
    {
        ["projects"] = Copy(projects.Where(p => (string)p["owner"] == user)),
        ["invited_projects"] = Copy(projects.Where(p => p["invited"].AsArray().Any(i => (string)i == user)))
    });
});

project.MapGet("/disciplines.json", (HttpContext ctx, string pid) => Json(ctx, new JsonObject { ["disciplines"] = Copy(Rows("disciplines", pid)) }));
project.MapGet("/model_containers.json", (HttpContext ctx, string pid) => Json(ctx, new JsonObject { ["model_containers"] = Copy(Rows("models", pid)) }));
project.MapPost("/model_containers.json", (HttpContext ctx, string pid) => SaveModel(ctx, pid, null));
project.MapPut("/model_containers/{mid}.json", (HttpContext ctx, string pid, string mid) => SaveModel(ctx, pid, mid));
project.MapGet("/model_containers/{mid}/export.xml", (HttpContext ctx, string pid, string mid) =>
{
    var model = Rows("models", pid).FirstOrDefault(m => (string)m["id"] == mid);
    return model == null ? Fail(ctx, 404, "No such model.") : Reply(ctx, File.ReadAllText(Path.Combine(dataDir, (string)model["file"])), "application/xml");
});

// Presigned upload: the service names the storage key, the file goes to /uploads of the same host.
project.MapPost("/presigned_posts", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    await Json(ctx, new JsonObject { ["url"] = $"https://{ctx.Request.Host}/uploads", ["form_fields"] = new JsonObject { ["key"] = NewKey(form["filename"]) } });
});
app.MapPost("/uploads", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var key = await Store(form["key"], form.Files["file"].OpenReadStream());
    // Each upload is answered with 201 and a PostResponse that holds only Key. An S3 form POST
    // answers 204 unless success_action_status asks for 201, and then its PostResponse also
    // carries Location, Bucket and ETag.
    ctx.Response.StatusCode = 201;
    await Reply(ctx, new XElement("PostResponse", new XElement("Key", key)).ToString(), "application/xml");
});

project.MapGet("/new_journal/entries/views.json", (HttpContext ctx, string pid) => Json(ctx, new JsonObject { ["views"] = Copy(Rows("views", pid)) }));

// Entries are stored under their CSV column names; include_properties[]=type_name asks for "Type name".
project.MapGet("/{journal}/entries.csv", (HttpContext ctx, string pid, string view) =>
{
    var entries = Rows("entries", pid).Where(e => view == null || (string)e["view"] == view).ToList();
    var wanted = ctx.Request.Query["include_properties[]"];
    var columns = wanted.Count > 0 ? new[] { "GlassHouseJournalGUID", "Name" }.Concat(wanted.Select(p => char.ToUpper(p[0]) + p[1..].Replace('_', ' ')))
        : entries.SelectMany(e => e.Select(p => p.Key)).Where(k => k != "project_id" && k != "view").Distinct();
    return Reply(ctx, Csv(columns.ToList(), entries), "text/csv");
});

project.MapPost("/new_journal/entries/csv_import", async (HttpContext ctx, string pid) =>
{
    var lines = (await new StreamReader(ctx.Request.Body).ReadToEndAsync()).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    var header = lines[0].Split(',');
    foreach (var line in lines.Skip(1))
    {
        var entry = new JsonObject { ["project_id"] = pid, ["view"] = "building_elements", ["GlassHouseJournalGUID"] = Guid.NewGuid().ToString().ToUpperInvariant() };
        var cells = line.Split(',');
        for (int i = 0; i < header.Length && i < cells.Length; i++) entry[header[i]] = cells[i];
        Table("entries").Add(entry);
    }
    Save();
    await Json(ctx, new JsonObject { ["imported"] = lines.Length - 1 });
});

project.MapGet("/property_sets.json", (HttpContext ctx, string pid) => Json(ctx, new JsonObject { ["property_sets"] = Copy(Rows("property_sets", pid)) }));

// <changes><objects><object id><changes><change change_time name old_value new_value/>, between from and to.
api.MapGet("/audit_log/bim_object_changes/{pid}", (HttpContext ctx, string pid, string from, string to) =>
{
    DateTime Time(string text) => DateTime.Parse(text.Replace(" UTC", ""), CultureInfo.InvariantCulture);
    DateTime start, end;
    try { start = from == null ? DateTime.MinValue : Time(from); end = to == null ? DateTime.MaxValue : Time(to); }
    catch (FormatException) { return Fail(ctx, 400, "Invalid time."); }
    var changes = Rows("changes", pid).Where(c => Time((string)c["change_time"]) >= start && Time((string)c["change_time"]) <= end);
    return Reply(ctx, new XElement("changes", new XElement("objects", changes.GroupBy(c => (string)c["object_id"]).Select(g =>
        new XElement("object", new XAttribute("id", g.Key), new XElement("changes", g.Select(c =>
            new XElement("change", new[] { "change_time", "name", "old_value", "new_value" }.Select(a => new XAttribute(a, (string)c[a])))))))))
        .ToString(), "application/xml");
});

// <connected_bimobjects><entries><entry guid><model id><object id/>: the links of each journal entry.
project.MapGet("/new_journal/entries/connected_bimobjects", (HttpContext ctx, string pid) =>
{
    string model = ctx.Request.Query["model-containing"];
    var exclude = ctx.Request.Query["exclude_entries_without_objects"] == "true";
    var entries = Rows("entries", pid).Select(e => new XElement("entry", new XAttribute("guid", (string)e["GlassHouseJournalGUID"]),
            Rows("links", pid).Where(l => (string)l["entry_guid"] == (string)e["GlassHouseJournalGUID"] && (string.IsNullOrEmpty(model) || (string)l["model_id"] == model))
                .Select(l => new XElement("model", new XAttribute("id", (string)l["model_id"] ?? ""),
                    l["object_ids"].AsArray().Select(o => new XElement("object", new XAttribute("id", (string)o)))))))
        .Where(e => !exclude || e.Descendants("object").Any());
    return Reply(ctx, new XElement("connected_bimobjects", new XElement("entries", entries)).ToString(), "application/xml");
});

project.MapPost("/bim_objects/journal_links", async (HttpContext ctx, string pid) =>
{
    var body = QueryHelpers.ParseQuery(await new StreamReader(ctx.Request.Body).ReadToEndAsync());
    var link = new JsonObject
    {
        ["id"] = NewId(), ["project_id"] = pid, ["entry_guid"] = (string)body.GetValueOrDefault("entry_guid"),
        ["software"] = (string)body.GetValueOrDefault("software"), ["model_id"] = null,
        ["object_ids"] = new JsonArray(body.GetValueOrDefault("object_guids[]").Select(g => (JsonNode)g).ToArray())
    };
    Table("links").Add(link);
    Save();
    await Json(ctx, new JsonObject { ["id"] = (string)link["id"] });
});
project.MapGet("/bim_objects/journal_links/{id}/status", (HttpContext ctx, string pid, string id) =>
    Rows("links", pid).Any(l => (string)l["id"] == id) ? Json(ctx, new JsonObject { ["id"] = id, ["status"] = "completed" }) : Fail(ctx, 404, "No such request."));

project.MapGet("/bim_objects/creation_tasks.json", (HttpContext ctx, string pid) => Json(ctx, new JsonObject { ["creation_tasks"] = Copy(Rows("creation_tasks", pid)) }));

// The task's products with a column for each property of the property sets asked for (psets[]=Name[lang]).
project.MapGet("/bim_objects/creation_tasks/{ctid}/products.json", (HttpContext ctx, string pid, string ctid) =>
{
    var task = Rows("creation_tasks", pid).FirstOrDefault(t => (string)t["id"] == ctid);
    if (task == null) return Fail(ctx, 404, "No such creation task.");
    var columns = new[] { "name" }.Concat(Psets(ctx, pid).SelectMany(s => s["properties"].AsArray()).Select(p => (string)p["name"])).ToList();
    return Reply(ctx, Csv(columns, task["products"].AsArray().Select(p => p.AsObject())), "text/csv");
});

// A shared parameter file: a group for each property set asked for (all without psets[]), a
// parameter for each Revit name.
project.MapGet("/metadata/revit_shared_parameters.txt", (HttpContext ctx, string pid) =>
{
    var sets = Psets(ctx, pid).ToList();
    var text = new StringBuilder("# Shared parameters of the project's property sets\n*GROUP\tID\tNAME\n");
    for (int i = 0; i < sets.Count; i++) text.Append($"GROUP\t{i + 1}\t{sets[i]["name"]}\n");
    text.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\n");
    var parameters = sets.SelectMany((s, i) => s["properties"].AsArray().Select(p => (name: (string)p["revit_name"] ?? (string)p["name"], group: i + 1)));
    foreach (var (name, group) in parameters.DistinctBy(p => p.name))
        text.Append($"PARAM\t{new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name)))}\t{name}\tText\t\t{group}\t1\n");
    return Reply(ctx, text.ToString(), "text/plain");
});

// Live-link channels: POST publishes an event (body = its data); GET waits up to 25 s for events
// after sequence number `after`, published since `since` (UTC ticks: a subscriber gets no events
// from before it subscribed), and answers [{"seq","channel","event","data"}].
app.MapPost("/channels/{channel}/events/{name}", async (HttpContext ctx, string channel, string name) =>
{
    var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
    lock (events)
    {
        events.Add(new JsonObject { ["seq"] = events.Count + 1, ["channel"] = channel, ["event"] = name, ["data"] = body, ["time"] = DateTime.UtcNow.Ticks });
        var done = published;
        published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        done.SetResult();
    }
    return Results.Accepted();
});
app.MapGet("/channels/{channel}", async (HttpContext ctx, string channel, int after = 0, long since = 0) =>
{
    var until = DateTime.UtcNow.AddSeconds(25);
    while (true)
    {
        JsonArray found;
        Task next;
        lock (events)
        {
            found = Copy(events.Where(e => (string)e["channel"] == channel && (int)e["seq"] > after && (long)e["time"] >= since));
            next = published.Task;
        }
        var left = until - DateTime.UtcNow;
        if (found.Count > 0 || left <= TimeSpan.Zero) { await Json(ctx, found); return; }
        await Task.WhenAny(next, Task.Delay(left));
    }
});

app.Run();

JsonArray Table(string name) => data[name].AsArray();
IEnumerable<JsonObject> Rows(string table, string pid) => Table(table).Select(n => n.AsObject()).Where(r => (string)r["project_id"] == pid);
JsonArray Copy(IEnumerable<JsonObject> rows) => new(rows.Select(r => r.DeepClone()).ToArray());
JsonObject User(HttpContext ctx) => Table("users").Select(n => n.AsObject()).FirstOrDefault(u => (string)u["key"] == ctx.Request.Headers["access-token"]);
string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
string NewKey(string fileName) => $"uploads/{NewId()}/{Path.GetFileName(fileName)}";
void Save() => File.WriteAllText(dataFile, data.ToJsonString(new() { WriteIndented = true }));
IEnumerable<JsonObject> Psets(HttpContext ctx, string pid)
{
    var names = ctx.Request.Query["psets[]"].Select(n => n.Split('[')[0]).ToList();
    return Rows("property_sets", pid).Where(s => names.Count == 0 || names.Contains((string)s["name"]));
}
string Csv(List<string> columns, IEnumerable<JsonObject> rows) =>
    string.Join("\n", rows.Select(r => string.Join(",", columns.Select(c => (string)r[c]))).Prepend(string.Join(",", columns))) + "\n";

async Task<string> Store(string key, Stream content)
{
    var path = Path.Combine(dataDir, key);
    Directory.CreateDirectory(Path.GetDirectoryName(path));
    using (var file = File.Create(path)) await content.CopyToAsync(file);
    return key;
}

// Create (mid null) or update a model from a multipart form with the file, or from a form with the
// key of a presigned upload (s3_file_key); discipline ids come repeated or comma-joined.
async Task SaveModel(HttpContext ctx, string pid, string mid)
{
    var form = await ctx.Request.ReadFormAsync();
    var model = mid == null ? new JsonObject { ["id"] = NewId(), ["project_id"] = pid, ["discipline_ids"] = new JsonArray() }
        : Rows("models", pid).FirstOrDefault(m => (string)m["id"] == mid);
    if (model == null) { await Fail(ctx, 404, "No such model."); return; }
    var file = form.Files["model_container[file]"];
    string key = file != null ? await Store(NewKey(file.FileName), file.OpenReadStream()) : form["model_container[s3_file_key]"];
    if (key == null || !File.Exists(Path.Combine(dataDir, key))) { await Fail(ctx, 422, "No uploaded model file."); return; }
    model["file"] = key;
    foreach (var field in new[] { "name", "description" })
        if (form.ContainsKey($"model_container[{field}]")) model[field] = form[$"model_container[{field}]"].ToString();
    var ids = form["model_container[discipline_ids][]"].Concat(form["model_container[discipline_ids]"]).SelectMany(v => v.Split(','));
    if (ids.Any()) model["discipline_ids"] = new JsonArray(ids.Select(id => (JsonNode)id).ToArray());
    if (mid == null) Table("models").Add(model);
    Save();
    await Json(ctx, model.DeepClone());
}

// Each reply carries its Content-Length (the UTF-8 byte count).
Task Reply(HttpContext ctx, string text, string type)
{
    var bytes = Encoding.UTF8.GetBytes(text);
    ctx.Response.ContentType = type + "; charset=utf-8";
    ctx.Response.ContentLength = bytes.Length;
    return ctx.Response.Body.WriteAsync(bytes).AsTask();
}
Task Json(HttpContext ctx, JsonNode node) => Reply(ctx, node.ToJsonString(), "application/json");
Task Fail(HttpContext ctx, int status, string error)
{
    ctx.Response.StatusCode = status;
    return Json(ctx, new JsonObject { ["error"] = error });
}
