/*
 * Adds a bindable string Uri property to WebView so XAML can bind to it. The property only stores
 * the value and does not set the inherited Source itself.
 */
using System;
using Xamarin.Forms;

namespace PricelistMobile
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }       
}
