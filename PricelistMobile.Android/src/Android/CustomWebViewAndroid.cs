/*
 * Registers this renderer for PricelistMobile.CustomWebView. It keeps the native web view showing
 * the element's Uri, loading it when an element is attached and again whenever the Uri property
 * changes.
 */
[assembly: global::Xamarin.Forms.ExportRenderer(typeof(global::PricelistMobile.CustomWebView), typeof(global::BRAVERO.CustomWebViewAndroid))]
namespace BRAVERO
{
    public class CustomWebViewAndroid : Xamarin.Forms.Platform.Android.WebViewRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                LoadUri();
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == global::PricelistMobile.CustomWebView.UriProperty.PropertyName)
            {
                LoadUri();
            }
        }

        void LoadUri()
        {
            string sUri = ((global::PricelistMobile.CustomWebView)Element).Uri;

            if (!string.IsNullOrEmpty(sUri))
            {
                //a local file (the downloaded document) or an address
                Control.LoadUrl(sUri.Contains("://") ? sUri : "file://" + sUri);
            }
        }
    }
}
