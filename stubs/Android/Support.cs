// Stand-in for the Android support libraries (Xamarin.Android.Support.*): the members that the head calls.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Phone.PermissionState(permission) == "granted" ? Permission.Granted : Permission.Denied;
        }
    }

    public class FileProvider
    {
        // content://AUTHORITY/NAME/PATH for a file under a root that the provider's paths file (file_paths.xml) names.
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var provider = Phone.Manifest.Descendants("provider").FirstOrDefault(p => (string)p.Attribute(Phone.A + "authorities") == authority)
                ?? throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            string paths = ((string)provider.Element("meta-data").Attribute(Phone.A + "resource")).Replace("@xml/", "");
            foreach (var root in System.Xml.Linq.XDocument.Load(Path.Combine(Phone.sAppDir, "Resources", "xml", paths + ".xml")).Root.Elements())
            {
                string folder = Path.GetFullPath(Path.Combine(root.Name.LocalName == "external-path" ? Phone.sExternalDir : Phone.sFilesDir, (string)root.Attribute("path") ?? "."));
                string full = Path.GetFullPath(file.Path);
                if (full.StartsWith(folder.TrimEnd('/') + "/"))
                {
                    string uri = "content://" + authority + "/" + (string)root.Attribute("name") + full.Substring(folder.TrimEnd('/').Length);
                    Phone.dicContentFiles[uri] = full;
                    return Net.Uri.Parse(uri);
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + file.Path);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return Phone.PermissionState(permission) == "denied";
        }

        // As Android: one request at a time (another one meanwhile is answered at once, cancelled, with empty arrays);
        // the device asks the user unless every permission asked is granted already or not declared in the manifest.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (Phone.oPermissionRequest != null)
            {
                activity.OnRequestPermissionsResult(requestCode, new string[0], new Permission[0]);
                return;
            }
            var request = Phone.oPermissionRequest = new Phone.PermissionRequest { oActivity = activity, asPermissions = permissions, iRequestCode = requestCode };
            if (permissions.All(p => Phone.PermissionState(p) == "granted" || !Phone.Declared(p)))
                SynchronizationContext.Current.Post(_ => request.Answer(false), null);
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;

        internal string sText, sActionText;
        internal Action<View> oAction;
        internal View oView;
        int iDuration;

        public static Snackbar Make(View view, string text, int duration)
        {
            return new Snackbar { oView = view, sText = text, iDuration = duration };
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            sActionText = text;
            oAction = clickHandler;
            return this;
        }

        // Shown on the screen in place of the one before; a short one goes away after 1.5 s.
        public async void Show()
        {
            Phone.oSnackbar = this;
            if (iDuration == LengthIndefinite)
                return;
            await Task.Delay(1500);
            if (Phone.oSnackbar == this)
                Phone.oSnackbar = null;
        }
    }
}
