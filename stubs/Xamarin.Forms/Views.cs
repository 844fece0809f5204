// Stand-in for Xamarin.Forms: visual elements, layouts and controls, their properties kept as values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class VisualElement : NavigableElement
    {
        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public bool InputTransparent { get => Get(false); set => Set(value); }
        public double WidthRequest { get => Get(-1.0); set => Set(value); }
        public double HeightRequest { get => Get(-1.0); set => Set(value); }
        public double MinimumWidthRequest { get => Get(-1.0); set => Set(value); }
        public double Scale { get => Get(1.0); set => Set(value); }
        public Color BackgroundColor { get => Get(Color.Default); set => Set(value); }
        public Rectangle Bounds { get; private set; }
        public double Width => Bounds.Width;
        public double Height => Bounds.Height;

        public event EventHandler SizeChanged;

        public bool Focus()
        {
            // Always reports success without moving focus; in Xamarin.Forms, Focus returns false
            // when no platform handler takes the request.
            return true;
        }

        // The platform gives the element its place; a new size raises SizeChanged.
        public void Layout(Rectangle bounds)
        {
            bool resized = bounds.Width != Bounds.Width || bounds.Height != Bounds.Height;
            Bounds = bounds;
            // Every child that is a VisualElement gets the parent's full size at the origin, with
            // no padding, spacing or options applied; Xamarin.Forms layouts place their children
            // in their own layout pass instead.
            foreach (VisualElement child in LogicalChildren.OfType<VisualElement>())
                child.Layout(new Rectangle(0, 0, bounds.Width, bounds.Height));
            if (resized)
                SizeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions HorizontalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public LayoutOptions VerticalOptions { get => Get(LayoutOptions.Fill); set => Set(value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        // The platform's touch.
        public void SendTapped(View sender)
        {
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get => Get(new Thickness()); set => Set(value); }

        /// <summary>
        /// Does nothing here; in Xamarin.Forms it invalidates the layout so the children are
        /// measured and placed again.
        /// </summary>
        public void ForceLayout()
        {
        }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;

        protected Layout()
        {
            children = new ElementCollection<T>(this);
        }

        public IList<T> Children => children;
        public override IEnumerable<Element> LogicalChildren => children;
    }

    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        // An element that the collection already holds is not added again.
        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
                return;
            base.InsertItem(index, item);
            owner.Adopt(item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
                item.Parent = null;
            base.ClearItems();
        }
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get => Get(StackOrientation.Vertical); set => Set(value); }
        public double Spacing { get => Get(6.0); set => Set(value); }
    }

    [Flags]
    public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

    public class AbsoluteLayout : Layout<View>
    {
        /// <summary>
        /// Both attached-property setters ignore their arguments here, so AbsoluteLayout children
        /// keep no bounds or flags; Xamarin.Forms stores them on the child for the layout to read.
        /// </summary>
        public static void SetLayoutBounds(BindableObject bindable, Rectangle value)
        {
        }

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags value)
        {
        }
    }

    public class Constraint
    {
        /// <summary>
        /// Both factories return an empty Constraint that drops the given size or measure, which
        /// Xamarin.Forms keeps to compute the child's position.
        /// </summary>
        public static Constraint Constant(double size)
        {
            return new Constraint();
        }

        public static Constraint RelativeToParent(Func<RelativeLayout, double> measure)
        {
            return new Constraint();
        }
    }

    public class RelativeLayout : Layout<View>
    {
        public new RelativeChildren Children { get; }

        public RelativeLayout()
        {
            Children = new RelativeChildren(base.Children);
        }

        public class RelativeChildren
        {
            readonly IList<View> list;

            internal RelativeChildren(IList<View> list)
            {
                this.list = list;
            }

            /// <summary>
            /// Both Add overloads only append the view and drop the bounds or constraints, so a
            /// RelativeLayout child here is placed like any other child; Xamarin.Forms records them
            /// for positioning.
            /// </summary>
            public void Add(View view, Func<Rectangle> bounds)
            {
                list.Add(view);
            }

            public void Add(View view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null)
            {
                list.Add(view);
            }

            public bool Remove(View view)
            {
                return list.Remove(view);
            }
        }
    }

    [ContentProperty("Content")]
    public class ContentView : Layout
    {
        View content;

        public View Content
        {
            get { return content; }
            set
            {
                content = Replace(content, value);
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => content == null ? Enumerable.Empty<Element>() : new Element[] { content };
    }

    public enum ScrollOrientation { Vertical, Horizontal, Both }

    public class ScrollView : ContentView
    {
        public ScrollOrientation Orientation { get => Get(ScrollOrientation.Vertical); set => Set(value); }
    }

    public enum TextAlignment { Start, Center, End }
    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public class Label : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public FormattedString FormattedText { get => Get<FormattedString>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
        public TextAlignment VerticalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
    }

    [ContentProperty("Spans")]
    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();

        public override string ToString()
        {
            return string.Concat(Spans.Select(s => s.Text));
        }
    }

    public class Span
    {
        public string Text { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public Color TextColor { get; set; }
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public FontAttributes FontAttributes { get => Get(FontAttributes.None); set => Set(value); }
        public ImageSource ImageSource { get => Get<ImageSource>(); set => Set(value); }

        public event EventHandler Clicked;

        // The platform's touch.
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Entry : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public string Placeholder { get => Get<string>(); set => Set(value); }
        public bool IsPassword { get => Get(false); set => Set(value); }
        public Color TextColor { get => Get(Color.Default); set => Set(value); }
        public double FontSize { get => Get(14.0); set => Set(value); }
        public string FontFamily { get => Get<string>(); set => Set(value); }
        public TextAlignment HorizontalTextAlignment { get => Get(TextAlignment.Start); set => Set(value); }
    }

    public enum Aspect { AspectFit, AspectFill, Fill }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        public Aspect Aspect { get => Get(Aspect.AspectFit); set => Set(value); }
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromResource(string resource, Type resolvingType)
        {
            return FromResource(resource, resolvingType.GetTypeInfo().Assembly);
        }

        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            sourceAssembly = sourceAssembly ?? Assembly.GetCallingAssembly();
            return new StreamImageSource { Name = resource, Stream = token => Task.FromResult(sourceAssembly.GetManifestResourceStream(resource)) };
        }

        public static ImageSource FromStream(Func<Stream> stream)
        {
            return new StreamImageSource { Name = "stream", Stream = token => Task.FromResult(stream()) };
        }

        public static ImageSource FromFile(string file)
        {
            return new FileImageSource { File = file };
        }

        public static ImageSource FromUri(Uri uri)
        {
            return new UriImageSource { Uri = uri };
        }

        public static implicit operator ImageSource(string source)
        {
            return Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        }
    }

    public class StreamImageSource : ImageSource
    {
        public string Name { get; set; }
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString()
        {
            return File;
        }
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return Uri.ToString();
        }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get(false); set => Set(value); }
        public Color Color { get => Get(Color.Default); set => Set(value); }
    }

    public class ProgressBar : View
    {
        public double Progress { get => Get(0.0); set => Set(value); }
    }

    /// <summary>
    /// Empty here; the Xamarin.Forms WebView has a Source property and navigation events.
    /// </summary>
    public class WebView : View
    {
    }
}

namespace Xamarin.Forms
{
    public class WebNavigatingEventArgs : EventArgs
    {
    }

    public class WebNavigatedEventArgs : EventArgs
    {
    }
}
