// Stand-in for Xamarin.Forms.Xaml: loads a page's embedded XAML at run time and builds its element tree.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    [Flags]
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is dropped here; Xamarin.Forms keeps it in the attribute's
        /// XamlCompilationOptions property.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public static class Extensions
    {
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        const string XNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        // Finds the XAML whose x:Class is the calling type and applies it to the view.
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            Assembly assembly = callingType.GetTypeInfo().Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                XDocument document;
                using (Stream stream = assembly.GetManifestResourceStream(name))
                    document = XDocument.Load(stream);
                if ((string)document.Root.Attribute(XName.Get("Class", XNamespace)) == callingType.FullName)
                {
                    Apply(view, document.Root, view, assembly);
                    return view;
                }
            }
            throw new InvalidOperationException("No XAML for " + callingType.FullName);
        }

        static Type TypeOf(XName name, Assembly assembly)
        {
            string ns = name.NamespaceName;
            if (ns == FormsNamespace)
                return typeof(Element).GetTypeInfo().Assembly.GetType("Xamarin.Forms." + name.LocalName, true);
            string clr = ns.Split(';')[0].Substring("clr-namespace:".Length) + "." + name.LocalName;
            return assembly.GetType(clr) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clr)).First(t => t != null);
        }

        static object Create(XElement element, object root, Assembly assembly)
        {
            object value = Activator.CreateInstance(TypeOf(element.Name, assembly));
            Apply(value, element, root, assembly);
            return value;
        }

        static void Apply(object target, XElement element, object root, Assembly assembly)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XNamespace || name == "Name")
                {
                    if (name == "Name" && root is Element scope)
                        scope.names[attribute.Value] = target;
                    continue;
                }
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    Type owner = TypeOf(XName.Get(name.Substring(0, dot), attribute.Name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName), assembly);
                    MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                    setter.Invoke(null, new[] { target, Convert(attribute.Value, setter.GetParameters()[1].ParameterType, element, assembly) });
                    continue;
                }
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    ev.AddEventHandler(target, handler.CreateDelegate(ev.EventHandlerType, root));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                property.SetValue(target, Convert(attribute.Value, property.PropertyType, element, assembly));
            }
            foreach (XElement child in element.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    PropertyInfo property = type.GetProperty(local.Substring(dot + 1));
                    foreach (XElement value in child.Elements())
                        SetOrAdd(target, property, Create(value, root, assembly));
                }
                else
                {
                    ContentPropertyAttribute content = type.GetCustomAttributes<ContentPropertyAttribute>(true).First();
                    SetOrAdd(target, type.GetProperty(content.Name), Create(child, root, assembly));
                }
            }
        }

        static void SetOrAdd(object target, PropertyInfo property, object value)
        {
            if (property.CanWrite)
                property.SetValue(target, value);
            else
                ((IList)property.GetValue(target)).Add(value);
        }

        static object Convert(string text, Type type, XElement element, Assembly assembly)
        {
            if (text.StartsWith("{") && text.EndsWith("}"))
            {
                string[] parts = text.Trim('{', '}').Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                string[] prefixed = parts[0].Split(':');
                XName name = XName.Get(prefixed[prefixed.Length - 1], prefixed.Length == 2 ? element.GetNamespaceOfPrefix(prefixed[0]).NamespaceName : element.GetDefaultNamespace().NamespaceName);
                Type extensionType;
                try
                {
                    extensionType = TypeOf(name, assembly);
                }
                catch (Exception)
                {
                    extensionType = TypeOf(XName.Get(name.LocalName + "Extension", name.NamespaceName), assembly);
                }
                IMarkupExtension extension = (IMarkupExtension)Activator.CreateInstance(extensionType);
                if (parts.Length == 2)
                    extensionType.GetProperty(extensionType.GetCustomAttributes<ContentPropertyAttribute>(true).First().Name).SetValue(extension, parts[1].Trim());
                // Markup extensions get a null service provider here, unlike the Xamarin.Forms
                // loader, which passes one, so an extension that asks for services finds none.
                return extension.ProvideValue(null);
            }
            double[] numbers() => text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(string))
                return text;
            if (type.GetTypeInfo().IsEnum)
                return Enum.Parse(type, text.Replace("|", ","), true);
            if (type == typeof(Color))
                return text.StartsWith("#") ? Color.FromHex(text) : typeof(Color).GetField(text).GetValue(null);
            if (type == typeof(LayoutOptions))
                return typeof(LayoutOptions).GetField(text).GetValue(null);
            if (type == typeof(Thickness))
            {
                double[] n = numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Rectangle))
            {
                double[] n = numbers();
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(ImageSource))
                return (ImageSource)text;
            // Types not handled above fall through to Convert.ChangeType, without the type
            // converters that Xamarin.Forms finds through TypeConverter attributes.
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
