/*
 * Starts the Xamarin.Forms application on Android and requests access to external storage.
 * OnCreate stores the screen size in density-independent units and the density factor on App. It
 * then initialises Xamarin.Essentials and Xamarin.Forms, loads App, and asks for write and read
 * storage permission if either is missing. Permission results go to Xamarin.Essentials; for the
 * storage request code, the outcome is also shown in a snackbar on the content view.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace PricelistMobile.Droid
{
    /// <summary>
    /// Because size and orientation changes are handled in place, rotation does not recreate the
    /// activity, so OnCreate, the screen measurements and the permission checks do not run again.
    /// </summary>
    [Activity(Label = "CalviDex Pricelist", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        View oMainView;
        /// <summary>
        /// Left at its default of 0; it is the request code for every storage request and the code
        /// that results are matched against.
        /// </summary>
        int STORAGE_PERMISSION_ID;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Pixels divided by density give density-independent units, e.g. 1080 px at density
            // 2.625 is about 411.4. These are set before App is constructed so that App can read
            // them.
            App.dScreenWidth = (double)Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density;
            App.dScreenHeight = (double)Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;
            App.dScreenScaleFactor = Resources.DisplayMetrics.Density;

            oMainView = this.FindViewById(Android.Resource.Id.Content);

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            LoadApplication(new App());

            // Each missing permission runs the whole request routine, which asks for both write
            // and read access.
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                RequestStoragePermission();
            }

            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                RequestStoragePermission();
            }
        }

        void RequestStoragePermission()
        {
            // This is true when the user has refused before; the snackbar then stays on screen
            // until Ok is tapped, and only that tap sends the request.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.WriteExternalStorage))
            {
                Snackbar.Make(oMainView, "Application need permission to manage PDF", Snackbar.LengthIndefinite).SetAction("Ok", obj =>
                {
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, STORAGE_PERMISSION_ID);
                }).Show();
            }
            else
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, STORAGE_PERMISSION_ID);
            }


            if (ActivityCompat.ShouldShowRequestPermissionRationale(this, Android.Manifest.Permission.ReadExternalStorage))
            {
                Snackbar.Make(oMainView, "Application need permission to manage PDF", Snackbar.LengthIndefinite).SetAction("Ok", obj =>
                {
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ReadExternalStorage }, STORAGE_PERMISSION_ID);
                }).Show();
            }
            else
            {
                ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ReadExternalStorage }, STORAGE_PERMISSION_ID);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == STORAGE_PERMISSION_ID)
            {
                // Each request asks for one permission, so success means a single granted entry.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    Snackbar.Make(oMainView, "Application is authorized to manage PDF", Snackbar.LengthShort).Show();
                }
                else
                {
                    Snackbar.Make(oMainView, "Application is not authorized to manage PDF", Snackbar.LengthShort).Show();
                }
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
