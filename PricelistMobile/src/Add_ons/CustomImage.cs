/*
 * Extends the Forms Image with two bindable properties, a string image source and a byte array.
 * When the string property changes on any platform except Android, its change handler copies the
 * value into the inherited Source. On Android that handler copies nothing. The byte property's
 * change handler is empty.
 */
using Xamarin.Forms;

namespace BRAVERO
{
    public class BRAVEROImage : Image
    {
        public bool bIsDecoded;

        public static BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                nameof(ImageSource),
                typeof(string),
                typeof(BRAVEROImage), 
                defaultValue: null,
                BindingMode.OneWay,               
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                	if (Device.OS != TargetPlatform.Android)
                	{
                		// The static handler receives the owning instance as bindable, so it is
                		// cast back to reach its properties. The string given to Source is
                		// converted to an ImageSource by the implicit conversion in Forms.
                		var o_this = (BRAVEROImage)bindable;
                		o_this.Source = o_this.ImageSource;
                	}
                });
        
        public static BindableProperty ImageBytesProperty =
            BindableProperty.Create(
                nameof(ImageBytes),
                typeof(byte[]),
                typeof(BRAVEROImage), 
                defaultValue: null,
                BindingMode.OneWay,               
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                });

        public string ImageSource
        {
            get { return GetValue(ImageSourceProperty) as string; }
            set { SetValue(ImageSourceProperty, value); }
        }        
        
        public byte[] ImageBytes
        {
            get { return GetValue(ImageBytesProperty) as byte[]; }
            set { SetValue(ImageBytesProperty, value); }
        }
    }
}
