// Stand-in for Mono.Android: the Android members that the head (PricelistMobile.Android) calls, answered by the device (stubs/Device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;

namespace Android
{
    // What the device gives the platform (screen, folders, Android version, the installed app) and what it shows of it.
    internal static class Phone
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        internal static int iWidthPixels, iHeightPixels;
        internal static float fDensity;
        internal static Version oAndroidVersion;
        internal static string sAppDir, sFilesDir, sExternalDir, sPermissionsFile;
        internal static Action<Intent> StartActivity;
        internal static Snackbar oSnackbar;
        internal static PermissionRequest oPermissionRequest;
        internal static readonly Dictionary<string, string> dicContentFiles = new Dictionary<string, string>();

        // The app's AndroidManifest.xml, installed beside the app's assembly.
        static XElement manifest;
        internal static XElement Manifest => manifest ?? (manifest = XDocument.Load(Path.Combine(sAppDir, "AndroidManifest.xml")).Root);

        // Storage permissions: "granted NAME" / "denied NAME" lines kept with the app's data.
        internal static string PermissionState(string permission)
        {
            string line = File.Exists(sPermissionsFile) ? File.ReadAllLines(sPermissionsFile).LastOrDefault(l => l.EndsWith(" " + permission)) : null;
            return line?.Split(' ')[0];
        }

        internal static bool Declared(string permission)
        {
            return Manifest.Elements("uses-permission").Any(u => (string)u.Attribute(A + "name") == permission);
        }

        internal class PermissionRequest
        {
            internal Activity oActivity;
            internal string[] asPermissions;
            internal int iRequestCode;

            // The user's answer (or none needed): declared permissions are granted when allowed or already granted.
            internal void Answer(bool allow)
            {
                oPermissionRequest = null;
                Permission[] results = asPermissions.Select(p =>
                {
                    bool declared = Declared(p);
                    bool granted = declared && (allow || PermissionState(p) == "granted");
                    if (declared)
                        File.AppendAllLines(sPermissionsFile, new[] { (granted ? "granted " : "denied ") + p });
                    return granted ? Permission.Granted : Permission.Denied;
                }).ToArray();
                oActivity.OnRequestPermissionsResult(iRequestCode, asPermissions, results);
            }
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        readonly View contentView = new View();

        public Window Window { get; } = new Window();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        // The launcher starts the activity.
        internal void Create()
        {
            OnCreate(null);
        }

        public View FindViewById(int id)
        {
            // Only Resource.Id.Content finds a view here, a single empty View, and any other id
            // gives null. Android instead searches the activity's view hierarchy for the id.
            return id == Resource.Id.Content ? contentView : null;
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }
}

namespace Android.Content
{
    public class Context
    {
        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => (string)Phone.Manifest.Attribute("package");
        public Resources Resources { get; } = new Resources();
        internal Java.IO.File FilesDir => new Java.IO.File(Phone.sFilesDir);

        public void StartActivity(Intent intent)
        {
            Phone.StartActivity(intent);
        }
    }

    public class ComponentName
    {
    }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        internal readonly Dictionary<string, object> dicExtras = new Dictionary<string, object>();
        internal string sType;
        internal ActivityFlags eFlags;

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public void SetType(string type)
        {
            sType = type;
        }

        public void SetFlags(ActivityFlags flags)
        {
            eFlags = flags;
        }

        public void AddFlags(ActivityFlags flags)
        {
            eFlags |= flags;
        }

        public void PutExtra(string name, object value)
        {
            dicExtras[name] = value;
        }

        public void PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            dicExtras[name] = value.ToList();
        }

        // The device's mail app takes the send actions.
        public ComponentName ResolveActivity(PackageManager packageManager)
        {
            // The package manager is ignored: send and send-multiple intents always resolve, and
            // every other action gives null. Android instead resolves against the activities
            // installed on the device.
            return Action == ActionSend || Action == ActionSendMultiple ? new ComponentName() : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public class PackageInfo
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        // The app's own package, installed from its manifest.
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The flags are ignored, and an unknown package throws ArgumentException. Android
            // instead throws PackageManager.NameNotFoundException.
            if (packageName != (string)Phone.Manifest.Attribute("package"))
                throw new ArgumentException("Package not found: " + packageName);
            return new PackageInfo { VersionName = (string)Phone.Manifest.Attribute(Phone.A + "versionName") };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels => Phone.iWidthPixels;
        public int HeightPixels => Phone.iHeightPixels;
        public float Density => Phone.fDensity;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IParcelable
    {
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Phone.sExternalDir);
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Views
{
    public class View
    {
    }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128 }

    public class Window
    {
        internal WindowManagerFlags eFlags;

        public void AddFlags(WindowManagerFlags flags)
        {
            eFlags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            eFlags &= ~flags;
        }
    }
}

namespace Android.Widget
{
    public class ImageView : View
    {
        internal Graphics.Bitmap oBitmap;

        public void SetImageBitmap(Graphics.Bitmap bm)
        {
            oBitmap = bm;
        }
    }
}

namespace Android.Webkit
{
    public class WebView : View
    {
        public string Url { get; private set; }

        public void LoadUrl(string url)
        {
            // Only the address is recorded, and Url gives it back as given; nothing is loaded.
            // Android's WebView instead fetches and shows the page.
            Url = url;
        }
    }
}

namespace Android.Net
{
    public class Uri : OS.IParcelable
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out System.Uri uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : text;

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned
    {
    }

    public static class Html
    {
        class Spanned : ISpanned
        {
            internal string text;

            public override string ToString()
            {
                return text;
            }
        }

        public static ISpanned FromHtml(string source)
        {
            // Only <br> becomes a line break and every other tag is dropped, so <p> or <div>
            // blocks run together. Android instead separates such blocks with line breaks.
            return new Spanned { text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(source ?? "", "<br */?>", "\n"), "<[^>]*>", "")) };
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }
    }
}
