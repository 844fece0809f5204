// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, FormsAppCompatActivity, ExportRenderer and the renderers the head derives from.
using System;
using System.ComponentModel;
using Android.OS;

namespace Xamarin.Forms
{
    // The renderer that the platform makes for each shown element of the type (or of a type derived from it).
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            ElementType = handler;
            RendererType = target;
        }

        internal Type ElementType { get; }
        internal Type RendererType { get; }
    }

    public static class Forms
    {
        // Android, and a phone or a tablet by the smaller side of the screen in dp.
        public static void Init(global::Android.Content.Context activity, Bundle bundle)
        {
            var oMetrics = activity.Resources.DisplayMetrics;
            Device.RuntimePlatform = Device.Android;
            Device.Idiom = Math.Min(oMetrics.WidthPixels, oMetrics.HeightPixels) / oMetrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        // Shows the application's MainPage.
        protected void LoadApplication(Application application)
        {
            application.SendStart();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    // What the platform (the device) holds of a renderer.
    internal interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
        global::Android.Views.View View { get; }
    }

    public class ViewRenderer<TView, TNativeView> : IVisualElementRenderer where TView : View where TNativeView : global::Android.Views.View, new()
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; } = new TNativeView();
        global::Android.Views.View IVisualElementRenderer.View => Control;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            TView old = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
            Element.PropertyChanged += (sender, e) => OnElementPropertyChanged(sender, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
    }
}
