// Stand-in for Xamarin.Essentials: the members that PricelistMobile calls, answered by the device.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static partial class Platform
    {
        // The app's private files folder, its versionName and the device's Android version, given by the device.
        internal static string sFilesDirectory;
        internal static string sVersionName;
        internal static Version oAndroidVersion;
    }

    public static partial class Email
    {
        // The device's mail app gets the message (written with the Android platform).
        static Task PlatformComposeAsync(EmailMessage message)
        {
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
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static partial class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            return PlatformComposeAsync(message);
        }
    }
}
