// Stand-in for Xamarin.Forms: Device, DependencyService and the value types the app uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }
    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }
    public enum NamedSize { Default, Micro, Small, Medium, Large }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        // Set by the platform that runs the app.
        public static string RuntimePlatform { get; set; } = Android;
        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        /// <summary>
        /// Any platform other than Android or iOS maps to Windows here; Xamarin.Forms maps only UWP
        /// to Windows and the rest to Other.
        /// </summary>
        public static TargetPlatform OS => RuntimePlatform == Android ? TargetPlatform.Android : RuntimePlatform == iOS ? TargetPlatform.iOS : TargetPlatform.Windows;

        // The main thread's context, taken when the application is made.
        public static SynchronizationContext MainThread { get; set; }

        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement)
        {
            return GetNamedSize(size, targetElement.GetType());
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            // With no captured main-thread context the action runs at once on the calling thread,
            // whereas Xamarin.Forms always queues it for the UI thread.
            if (MainThread == null)
                action();
            else
                MainThread.Post(_ => action(), null);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // Ticks come from a thread-pool timer on a fixed period, each posted to the main
            // thread, so the next tick does not wait for the callback to finish as it does in
            // Xamarin.Forms.
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType)
        {
            Implementor = implementorType;
        }

        public Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        // One shared instance of the class that an assembly's [Dependency] names.
        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                if (!instances.TryGetValue(typeof(T), out object instance))
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                        .Select(d => d.Implementor)
                        .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                    instance = type == null ? null : Activator.CreateInstance(type);
                    instances[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public struct Color
    {
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
            IsDefault = false;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault { get; private set; }

        /// <summary>
        /// All four components are 0 here, while the Xamarin.Forms Default has each component at
        /// -1.
        /// </summary>
        public static Color Default => new Color { IsDefault = true };

        public static Color FromRgb(int r, int g, int b)
        {
            return FromRgba(r, g, b, 255);
        }

        public static Color FromRgb(double r, double g, double b)
        {
            return new Color(r, g, b, 1);
        }

        public static Color FromRgba(int r, int g, int b, int a)
        {
            return new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        }

        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            return hex.Length == 8
                ? FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24))
                : FromRgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
        }

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromHex("FFFFFF");
        public static readonly Color Gray = FromHex("808080");
        public static readonly Color DimGray = FromHex("696969");
        public static readonly Color Red = FromHex("FF0000");
        public static readonly Color Green = FromHex("008000");
        public static readonly Color Yellow = FromHex("FFFF00");
        public static readonly Color Pink = FromHex("FFC0CB");
        public static readonly Color Bisque = FromHex("FFE4C4");
        public static readonly Color Chartreuse = FromHex("7FFF00");
        public static readonly Color SaddleBrown = FromHex("8B4513");
        public static readonly Color PaleVioletRed = FromHex("DB7093");
        public static readonly Color LightSeaGreen = FromHex("20B2AA");
        public static readonly Color BlueViolet = FromHex("8A2BE2");
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize)
        {
            return new Thickness(uniformSize);
        }
    }

    public struct Rectangle
    {
        /// <summary>
        /// x and y are dropped and there is no X or Y property, unlike the Xamarin.Forms Rectangle.
        /// </summary>
        public Rectangle(double x, double y, double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}
