// Stand-in for Xamarin.Essentials: the members that PricelistMobile calls, answered by the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        // The app's private files folder, its versionName and the device's Android version, taken by Init from the activity and the device.
        internal static string sFilesDirectory;
        internal static string sVersionName;
        internal static Version oAndroidVersion;

        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            sFilesDirectory = activity.FilesDir.Path;
            sVersionName = activity.PackageManager.GetPackageInfo(activity.PackageName, 0).VersionName;
            oAndroidVersion = Android.Phone.oAndroidVersion;
        }

        /// <summary>
        /// Does nothing here; in Xamarin.Essentials this hands the result to its pending permission
        /// requests, which otherwise never complete.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public static class Email
    {
        // The device's mail app gets the message through an Intent started on the current activity.
        public static Task ComposeAsync(EmailMessage message)
        {
            Intent intent = new Intent(message.Attachments.Count > 1 ? Intent.ActionSendMultiple : Intent.ActionSend);
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraSubject, message.Subject);
            intent.PutExtra(Intent.ExtraText, message.Body);
            if (message.Attachments.Count > 0)
                intent.PutParcelableArrayListExtra(Intent.ExtraStream, message.Attachments.Select(a => (IParcelable)Android.Net.Uri.Parse(a.FullPath)).ToList());
            Platform.CurrentActivity.StartActivity(intent);
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Platform.sFilesDirectory;
    }

    public static class AppInfo
    {
        public static string VersionString => Platform.sVersionName;
    }

    public static class DeviceInfo
    {
        public static Version Version => Platform.oAndroidVersion;
    }

    public static class ExperimentalFeatures
    {
        /// <summary>
        /// Does nothing here; Xamarin.Essentials keeps the names it is given and rejects use of an
        /// experimental feature not enabled this way.
        /// </summary>
        public static void Enable(params string[] featureNames)
        {
        }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }
}
