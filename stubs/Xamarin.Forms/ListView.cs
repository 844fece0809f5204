// Stand-in for Xamarin.Forms: ListView, its cells and templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Type type;

        public DataTemplate()
        {
        }

        public DataTemplate(Type type)
        {
            this.type = type;
        }

        public object CreateContent()
        {
            return Activator.CreateInstance(type);
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            return OnSelectTemplate(item, container);
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public double Height { get; set; } = -1;

        public event EventHandler Appearing;

        protected virtual void OnAppearing()
        {
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing here; Xamarin.Forms asks the list to measure the row again when
        /// HasUnevenRows is set.
        /// </summary>
        public void ForceUpdateSize()
        {
        }

        // The platform shows the cell.
        public void SendAppearing()
        {
            OnAppearing();
        }
    }

    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get { return view; }
            set
            {
                view = value;
                Adopt(view);
            }
        }

        public override IEnumerable<Element> LogicalChildren => view == null ? Enumerable.Empty<Element>() : new Element[] { view };
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }

    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }

    public class ListView : View
    {
        object selectedItem;

        public ListView()
        {
        }

        /// <summary>
        /// The caching strategy is ignored: each row gets a new cell from CreateCell, where
        /// Xamarin.Forms reuses cells under the recycling strategies.
        /// </summary>
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
        }

        public IEnumerable ItemsSource
        {
            get => Get<IEnumerable>();
            set
            {
                if (ItemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnItemsChanged;
                Set(value);
                if (value is INotifyCollectionChanged now)
                    now.CollectionChanged += OnItemsChanged;
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ItemsSource));
        }

        public DataTemplate ItemTemplate { get => Get<DataTemplate>(); set => Set(value); }
        public int RowHeight { get => Get(-1); set => Set(value); }
        public bool HasUnevenRows { get => Get(false); set => Set(value); }
        public SeparatorVisibility SeparatorVisibility { get => Get(SeparatorVisibility.Default); set => Set(value); }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                OnPropertyChanged();
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        // The platform makes the cell of an item from the template, as a shown row.
        public Cell CreateCell(object item)
        {
            DataTemplate template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            Cell cell = (Cell)template.CreateContent();
            cell.Parent = this;
            cell.BindingContext = item;
            return cell;
        }

        // The platform's touch on a row.
        public void NotifyRowTapped(object item)
        {
            SelectedItem = item;
        }
    }
}
