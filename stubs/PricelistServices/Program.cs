// Replacement for the pricelist web service (Servant.SERVICE_PATH = BASE/PricelistServices/api) and the document mirror (Servant.ATTACHMENT_URL = BASE/Mirror/Doc/) of PricelistMobile.
// Run: dotnet run --project stubs/PricelistServices -- --urls http://127.0.0.1:5080 [--data DIR]
using Microsoft.AspNetCore.StaticFiles;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var store = new Store(Store.Find(builder.Configuration["data"], builder.Environment.ContentRootPath));
Console.WriteLine("Pricelist services: data from " + store.Folder);

// Every answer is {"Response": {...}} with sReturnCode "OK" or "KO" and sMessage.
IResult Ok(object fields) => Answer("OK", "", fields);
IResult Ko(string message, object fields = null) => Answer("KO", message, fields);
IResult Answer(string code, string message, object fields) {
    var response = new Dictionary<string, object> { ["sReturnCode"] = code, ["sMessage"] = message };
    if (fields != null) {
        foreach (var p in fields.GetType().GetProperties()) response[p.Name] = p.GetValue(fields);
    }
    return Results.Json(new Dictionary<string, object> { ["Response"] = response }, Store.Json);
}

User FindUser(string name) =>
    store.Load<User>("users").FirstOrDefault(u => string.Equals(u.sUserName, (name ?? "").Trim(), StringComparison.OrdinalIgnoreCase));

List<Pricelist> Assigned(User user) {
    var all = store.Load<Pricelist>("pricelists");
    return user.aiPricelistId.Select(id => all.FirstOrDefault(p => p.iPricelistId == id)).Where(p => p != null).ToList();
}

Pricelist FindPricelist(int id) => store.Load<Pricelist>("pricelists").FirstOrDefault(p => p.iPricelistId == id);

string Fill(string value, string fallback) => string.IsNullOrEmpty(value) ? fallback : value;

// --delay MS: every answer waits that long, as a slow network does.
int iDelay = builder.Configuration.GetValue("delay", 0);
app.Use(async (context, next) => { await Task.Delay(iDelay); await next(); });

var api = app.MapGroup("/PricelistServices/api");

// ServiceManager.DoLogin: reads sReturnCode, bLocked (sets Servant.bUserLocked, so it is always sent), the profile
// fields when OK, sMessage otherwise.
api.MapPost("/Login/ValidateUser", (Request r) => {
    var user = FindUser(r.sUserName);
    if (user == null) return Ko("User not found.", new { bLocked = false });
    if (user.sPassword != r.sPassword) return Ko("Wrong password.", new { bLocked = false });
    if (user.bLocked) return Ko("User is locked.", new { bLocked = true });
    return Ok(new { bLocked = false, user.sUserName, user.sFirstName, user.sLastName, user.sMail, user.sLanguage });
});

// ServiceManager.GetPricelistList: the pricelists assigned to the user, each to download (iUpdateType 1); an empty
// list for a user without pricelists, for which the app shows its own message.
api.MapPost("/Pricelist/GetPricelistList", (Request r) => {
    var user = FindUser(r.sUserName);
    if (user == null) return Ko("User not found.");
    if (user.bLocked) return Ko("User is locked.");
    var lists = Assigned(user);
    lists.ForEach(p => p.iUpdateType = 1);
    return Ok(new { lstPricelists = lists });
});

// ServiceManager.GetPricelistList (Servant.bDownloadUpdates) and GetUpdates: the assigned pricelists that the app's
// asPricelistId lacks (iUpdateType 1, to download) and the ones it holds that are no longer assigned (iUpdateType 2, to delete).
api.MapPost("/Pricelist/GetUpdatePricelistList", (Request r) => {
    var user = FindUser(r.sUserName);
    if (user == null) return Ko("User not found.");
    if (user.bLocked) return Ko("User is locked.");
    var held = (r.asPricelistId ?? new()).Select(e => int.TryParse(e.ToString(), out int id) ? id : 0).Where(id => id != 0).ToList();
    var assigned = Assigned(user);
    var updates = assigned.Where(p => !held.Contains(p.iPricelistId)).ToList();
    updates.ForEach(p => p.iUpdateType = 1);
    foreach (int id in held.Where(id => !assigned.Any(p => p.iPricelistId == id))) {
        var removed = FindPricelist(id) ?? new Pricelist { iPricelistId = id };
        removed.iUpdateType = 2;
        updates.Add(removed);
    }
    return Ok(new { lstPricelists = updates });
});

// Navigation tree of one pricelist; node attributes carry the pricelist and node ids, and the special pages become
// absolute addresses of this server's mirror (the app downloads them with GetByteArrayAsync as they are).
api.MapPost("/Pricelist/GetPricelistNavigation", (Request r, HttpRequest http) => {
    var pricelist = FindPricelist(r.iPricelistId);
    if (pricelist == null) return Ko("Pricelist " + r.iPricelistId + " not found.");
    string mirror = http.Scheme + "://" + http.Host + http.PathBase + "/Mirror/Doc/";
    string Page(string file) => string.IsNullOrEmpty(file) || file.Contains("://") ? file ?? "" : mirror + file;
    var nodes = store.Load<Navigation>("navigation").Where(n => n.iPriceListId == pricelist.iPricelistId).OrderBy(n => n.iNavigationOrder).ToList();
    foreach (var n in nodes) {
        if (n.iBrand == 0) n.iBrand = pricelist.iBrand;
        if (n.iNodeType == 0) n.iNodeType = pricelist.iType;
        n.sLanguageCode = Fill(n.sLanguageCode, pricelist.sLanguageCode);
        n.sCountryCode = Fill(n.sCountryCode, pricelist.sCountryCode);
        var a = n.oPricelistNavigationNodeAttribute;
        if (a == null) continue;
        a.iPricelistId = n.iPriceListId;
        a.iNavigationCode = n.iNavigationCode;
        a.sBeforeSpecialPageFileName = Page(a.sBeforeSpecialPageFileName);
        a.sAfterScecialPageFileName = Page(a.sAfterScecialPageFileName);
    }
    return Ok(new { lstNavigation = nodes });
});

// Products of one pricelist with their attributes.
api.MapPost("/Pricelist/GetPricelistProducts", (Request r) => {
    var pricelist = FindPricelist(r.iPricelistId);
    if (pricelist == null) return Ko("Pricelist " + r.iPricelistId + " not found.");
    var products = store.Load<Product>("products").Where(p => p.iPriceListId == pricelist.iPricelistId).ToList();
    foreach (var p in products) {
        if (p.iBrand == 0) p.iBrand = pricelist.iBrand;
        if (p.iNodeType == 0) p.iNodeType = pricelist.iType;
        if (p.oPricelistProductAttributeModel is { } a) {
            a.iPriceListId = p.iPriceListId;
            a.sIntCode = p.sIntCode;
            a.iBrand = p.iBrand;
        }
    }
    return Ok(new { lstProducts = products });
});

// Accessories of one pricelist: each is a product of the pricelist (sAccessory is its sIntCode), whose plain description
// and image are used when the accessory line has none.
List<Accessory> Accessories(Pricelist pricelist, bool optional) {
    var products = store.Load<Product>("products").Where(p => p.iPriceListId == pricelist.iPricelistId).ToList();
    var list = store.Load<Accessory>("accessories").Where(a => a.iPriceListId == pricelist.iPricelistId && a.bOptional == optional).ToList();
    foreach (var a in list) {
        var product = products.FirstOrDefault(p => p.sIntCode == a.sAccessory);
        if (a.iBrand == 0) a.iBrand = pricelist.iBrand;
        a.sAccessoryDescription = Fill(a.sAccessoryDescription, product?.sProductDescription ?? "");
        a.sPriFilePath = Fill(a.sPriFilePath, product?.sPriFilePath ?? "");
    }
    return list;
}

api.MapPost("/Pricelist/GetPricelistIncludedAccessories", (Request r) => {
    var pricelist = FindPricelist(r.iPricelistId);
    if (pricelist == null) return Ko("Pricelist " + r.iPricelistId + " not found.");
    return Ok(new { lstIncludedAccessories = Accessories(pricelist, false) });
});

// The app reads this list under its own spelling "lstOptioanlAccessories".
api.MapPost("/Pricelist/GetPricelistOptionalAccessories", (Request r) => {
    var pricelist = FindPricelist(r.iPricelistId);
    if (pricelist == null) return Ko("Pricelist " + r.iPricelistId + " not found.");
    return Ok(new { lstOptioanlAccessories = Accessories(pricelist, true) });
});

// Documents of one pricelist; sFilePath and sFilePreviewPath are relative to the mirror (Servant.ATTACHMENT_URL).
api.MapPost("/Pricelist/GetPricelistDocuments", (Request r) => {
    var pricelist = FindPricelist(r.iPricelistId);
    if (pricelist == null) return Ko("Pricelist " + r.iPricelistId + " not found.");
    return Ok(new { lstDocuments = store.Load<Document>("documents").Where(d => d.iPricelistId == pricelist.iPricelistId).ToList() });
});

// Translations of the language asked (the user's sLanguage); the app reads "sTranslationId".
api.MapPost("/Utility/GetTranslations", (Request r) => {
    var list = store.Load<Translation>("translations")
        .Where(t => string.Equals(t.sLanguageCode, r.slanguageCode ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
    return Ok(new { lstTranslation = list });
});

// ServiceManager.WriteLog: one line on standard output with the user and the text.
api.MapPost("/Utility/WriteLog", (Request r) => {
    string Line(string s) => (s ?? "").Replace('\r', ' ').Replace('\n', ' ');
    Console.WriteLine("WriteLog user=" + Line(r.sUserName) + " key=" + Line(r.sKey) + " type=" + r.iType + " text=" + Line(r.sDescription));
    return Ok(null);
});

// The mirror: images, PDF documents and special pages under DATA/Mirror/Doc/.
var types = new FileExtensionContentTypeProvider();
app.MapGet("/Mirror/Doc/{**path}", (string path) => {
    string root = Path.GetFullPath(store.MirrorFolder) + Path.DirectorySeparatorChar;
    string file = Path.GetFullPath(Path.Combine(root, path ?? ""));
    if (!file.StartsWith(root) || !File.Exists(file)) return Results.NotFound();
    return Results.File(file, types.TryGetContentType(file, out var type) ? type : "application/octet-stream");
});

app.Run();
