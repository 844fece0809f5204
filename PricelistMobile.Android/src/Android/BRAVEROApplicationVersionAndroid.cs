/*
 * Returns the installed app's version name by asking the package manager about the application
 * context's own package.
 */
namespace BRAVERO
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;

    public class BRAVEROApplicationVersionAndroid : IJXCApplicationVersion
    {
        public string GetApplicationVersion()
        {
            Context context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName; 
        }
    }
}
