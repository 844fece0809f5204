// Replacement for the pricelist web service and document mirror of PricelistMobile: the records it serves, named as the app reads them, and the data folder they are read from.
using System.Text.Encodings.Web;
using System.Text.Json;

// The body of every call the app posts (LoginModel, RequestPricelistListModel, RequestPricelistModel,
// RequestTranslationModel, LogModel): one class, each call reads its own fields.
public class Request {
    public string sUserName { get; set; }
    public string sPassword { get; set; }
    public int iBrand { get; set; }
    public int iType { get; set; }
    public List<JsonElement> asPricelistId { get; set; }
    public int iPricelistId { get; set; }
    public string slanguageCode { get; set; }
    public string sDescription { get; set; }
    public string sKey { get; set; }
}

public class User {
    public string sUserName { get; set; } = "";
    public string sPassword { get; set; } = "";
    public bool bLocked { get; set; }
    public string sFirstName { get; set; } = "";
    public string sLastName { get; set; } = "";
    public string sMail { get; set; } = "";
    public string sLanguage { get; set; } = "";
    public List<int> aiPricelistId { get; set; } = new();
}

public class Pricelist {
    public int iPricelistId { get; set; }
    public int iBrand { get; set; }
    public string sLanguageCode { get; set; } = "";
    public string sDescription { get; set; } = "";
    public string sCountryCode { get; set; } = "";
    public int iYear { get; set; }
    public int iType { get; set; }
    public string sCurSymbol { get; set; } = "";
    public string sLevelStandardPower { get; set; } = "";
    public bool bViewPNCLaundry { get; set; }
    public bool bViewPowerLaundry { get; set; }
    public int iUpdateType { get; set; }
}

public class Navigation {
    public int iPriceListId { get; set; }
    public int iNavigationCode { get; set; }
    public int iBrand { get; set; }
    public string sLevel1 { get; set; } = "";
    public string sLevel2 { get; set; } = "";
    public string sLevel3 { get; set; } = "";
    public string sLevel4 { get; set; } = "";
    public int iNavigationOrder { get; set; }
    public int iNodeType { get; set; }
    public string sNavigationDescription { get; set; } = "";
    public string sLanguageCode { get; set; } = "";
    public string sDescription { get; set; } = "";
    public string sCountryCode { get; set; } = "";
    public NodeAttribute oPricelistNavigationNodeAttribute { get; set; } // null is sent as null: the app needs the key
}

public class NodeAttribute {
    public int iPricelistId { get; set; }
    public int iNavigationCode { get; set; }
    public string sBeforeText { get; set; } = "";
    public string sAfterText { get; set; } = "";
    public string sBeforeSpecialPageFileName { get; set; } = "";
    public string sAfterScecialPageFileName { get; set; } = "";
    public bool bPrintEnergeticClass { get; set; }
    public bool bNewPageBefore { get; set; }
    public string sTitleText { get; set; } = "";
}

public class Product {
    public int iPriceListId { get; set; }
    public int iLevel { get; set; }
    public string sIntCode { get; set; } = "";
    public int iBrand { get; set; }
    public string sProductDescription { get; set; } = "";
    public int iProductOrder { get; set; }
    public string sDescription { get; set; } = "";
    public double fPrice { get; set; }
    public string sPNC { get; set; } = "";
    public string sShortProductDescription { get; set; } = "";
    public string sCommModel { get; set; } = "";
    public string sFactModel { get; set; } = "";
    public string sPriFilePath { get; set; } = "";
    public int iNodeType { get; set; }
    public bool bConnectable { get; set; }
    public bool bQualifiesForIndustry40 { get; set; }
    public int iModelOrder { get; set; }
    public ProductAttribute oPricelistProductAttributeModel { get; set; } // null is sent as null, as the node attribute is
}

public class ProductAttribute {
    public int iPriceListId { get; set; }
    public string sIntCode { get; set; } = "";
    public int iBrand { get; set; }
    public double fHeight { get; set; }
    public double fWidth { get; set; }
    public double fDepth { get; set; }
    public string sVoltage { get; set; } = "";
    public string sPhases { get; set; } = "";
    public string sFrequency { get; set; } = "";
    public double fWeightNet { get; set; }
    public double fWeightEurope { get; set; }
    public double fVolumeEurope { get; set; }
    public double fPowerGas { get; set; }
    public string sHACCP { get; set; } = "";
    public double fPowerElek { get; set; }
    public string sEnergyClass { get; set; } = "";
    public double fEnergyConsYear { get; set; }
    public string sWorkingConditions { get; set; } = "";
    public double fNetCap { get; set; }
    public double fPowerSTDElek { get; set; }
}

public class Accessory {
    public int iPriceListId { get; set; }
    public string sIntCode { get; set; } = "";
    public string sAccessory { get; set; } = "";
    public int iBrand { get; set; }
    public bool bOptional { get; set; }
    public int iQty { get; set; }
    public double fPrice { get; set; }
    public string sAccessoryDescription { get; set; } = "";
    public string sDescription { get; set; } = "";
    public string sPriFilePath { get; set; } = "";
}

public class Document {
    public int iPricelistId { get; set; }
    public string sIntCode { get; set; } = "";
    public string sDocType { get; set; } = "";
    public string sDocNumber { get; set; } = "";
    public string sDocEdition { get; set; } = "";
    public string sDescription { get; set; } = "";
    public int iIdFile { get; set; }
    public string sFilePath { get; set; } = "";
    public string sFilePreviewPath { get; set; } = "";
}

public class Translation {
    public string sTranslationId { get; set; } = "";
    public string sTranslatedText { get; set; } = "";
    public string sLanguageCode { get; set; } = "";
}

// The data folder: one JSON file a kind of record, read again on each request so that a test can change it;
// Mirror/Doc/ holds the mirror's files.
public class Store {
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) {
        PropertyNamingPolicy = null,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public string Folder { get; }
    public string MirrorFolder => Path.Combine(Folder, "Mirror", "Doc");

    public Store(string folder) { Folder = Path.GetFullPath(folder); }

    public List<T> Load<T>(string name) {
        string path = Path.Combine(Folder, name + ".json");
        return File.Exists(path) ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), Json) ?? new() : new();
    }

    // --data DIR, else the Data folder beside the project (found from the content root or upwards from the
    // program's folder), else the Data folder copied beside the program.
    public static string Find(string option, string contentRoot) {
        if (!string.IsNullOrEmpty(option)) return option;
        foreach (var start in new[] { contentRoot, AppContext.BaseDirectory }) {
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent) {
                if (File.Exists(Path.Combine(d.FullName, "PricelistServices.csproj"))) return Path.Combine(d.FullName, "Data");
            }
        }
        return Path.Combine(AppContext.BaseDirectory, "Data");
    }
}
