// Stand-in for Xamarin.Forms: bindable properties and the element tree.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public string PropertyName { get; private set; }
        public object DefaultValue { get; private set; }
        internal BindingPropertyChangedDelegate PropertyChanged;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay, object validateValue = null, BindingPropertyChangedDelegate propertyChanged = null)
        {
            // Only the name, default value and change callback are kept: validateValue is never
            // called and the binding mode is dropped, whereas Xamarin.Forms rejects a value its
            // validator refuses.
            return new BindableProperty { PropertyName = propertyName, DefaultValue = defaultValue, PropertyChanged = propertyChanged };
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        object bindingContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public object GetValue(BindableProperty property)
        {
            return values.TryGetValue(property, out object value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            object old = GetValue(property);
            values[property] = value;
            if (Equals(old, value))
                return;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);
        }

        public object BindingContext
        {
            get { return bindingContext; }
            set
            {
                if (ReferenceEquals(bindingContext, value))
                    return;
                bindingContext = value;
                OnBindingContextChanged();
                OnPropertyChanged();
            }
        }

        protected virtual void OnBindingContextChanged()
        {
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Plain properties kept as values, raising PropertyChanged like bindable ones.
        readonly Dictionary<string, object> plain = new Dictionary<string, object>();

        protected T Get<T>(T defaultValue = default(T), [CallerMemberName] string name = null)
        {
            return plain.TryGetValue(name, out object value) ? (T)value : defaultValue;
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            bool had = plain.TryGetValue(name, out object old);
            plain[name] = value;
            if (!had || !Equals(old, value))
                OnPropertyChanged(name);
        }
    }

    public class Element : BindableObject
    {
        public Element Parent { get; set; }

        // The elements below this one, as the platform walks them.
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (e.names.TryGetValue(name, out object found))
                    return found;
            return null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (Element child in LogicalChildren)
                if (child.BindingContext == null || child.inheritedContext)
                {
                    child.BindingContext = BindingContext;
                    child.inheritedContext = true;
                }
        }

        internal bool inheritedContext;

        // The child in place of the old one.
        internal T Replace<T>(T old, T child) where T : Element
        {
            if (old != null)
                old.Parent = null;
            Adopt(child);
            return child;
        }

        internal void Adopt(Element child)
        {
            if (child == null)
                return;
            child.Parent = this;
            if (BindingContext != null && child.BindingContext == null)
            {
                child.BindingContext = BindingContext;
                child.inheritedContext = true;
            }
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }

    public class NavigableElement : Element
    {
        public INavigation Navigation
        {
            // Gives the nearest NavigationPage above, or null when there is none; in Xamarin.Forms
            // Navigation is never null.
            get
            {
                for (Element e = this; e != null; e = e.Parent)
                    if (e is NavigationPage page)
                        return page;
                return null;
            }
        }
    }

    public interface INavigation
    {
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }
}
