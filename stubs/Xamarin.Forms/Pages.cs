// Stand-in for Xamarin.Forms: pages, navigation, alerts and the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public string Title { get => Get<string>(); set => Set(value); }
        public string BackgroundImage { get => Get<string>(); set => Set(value); }
        public Thickness Padding { get => Get(new Thickness()); set => Set(value); }

        // True while the page is the one shown, or part of it.
        public bool IsShown { get; private set; }

        protected virtual void OnAppearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            return false;
        }

        public virtual void SendAppearing()
        {
            if (IsShown)
                return;
            IsShown = true;
            OnAppearing();
        }

        /// <summary>
        /// No OnDisappearing or Disappearing event is raised here, and SendAppearing raises no
        /// Appearing event, unlike Xamarin.Forms pages.
        /// </summary>
        public virtual void SendDisappearing()
        {
            if (!IsShown)
                return;
            IsShown = false;
        }

        // The device's back key: true when the page handled it.
        public virtual bool SendBackButtonPressed()
        {
            return OnBackButtonPressed();
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return AlertArguments.Show(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return AlertArguments.Show(title, message, accept, cancel);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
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

    public class NavigationPage : Page, INavigation
    {
        readonly List<Page> stack = new List<Page>();

        public NavigationPage(Page root)
        {
            stack.Add(root);
            Adopt(root);
        }

        public Page CurrentPage => stack[stack.Count - 1];
        public override IEnumerable<Element> LogicalChildren => stack;

        /// <summary>
        /// Does nothing here; Xamarin.Forms stores the value on the page and hides the bar when it
        /// is false.
        /// </summary>
        public static void SetHasNavigationBar(BindableObject page, bool value)
        {
        }

        public Task PushAsync(Page page)
        {
            Page previous = CurrentPage;
            stack.Add(page);
            Adopt(page);
            if (IsShown)
            {
                previous.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            if (stack.Count == 1)
                return Task.FromResult<Page>(null);
            Page page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            if (IsShown)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            return Task.FromResult(page);
        }

        public override void SendAppearing()
        {
            base.SendAppearing();
            CurrentPage.SendAppearing();
        }

        public override void SendDisappearing()
        {
            CurrentPage.SendDisappearing();
            base.SendDisappearing();
        }

        // Back pops the stack when the page shown does not handle it.
        public override bool SendBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            if (stack.Count == 1)
                return false;
            PopAsync();
            return true;
        }
    }

    public enum MasterBehavior { Default, SplitOnLandscape, Split, SplitOnPortrait, Popover }

    public class MasterDetailPage : Page
    {
        Page master;
        Page detail;

        public Page Master
        {
            get { return master; }
            set { Swap(ref master, value); }
        }

        public Page Detail
        {
            get { return detail; }
            set { Swap(ref detail, value); }
        }

        void Swap(ref Page field, Page value)
        {
            Page old = field;
            field = value;
            Adopt(value);
            if (IsShown)
            {
                old?.SendDisappearing();
                value?.SendAppearing();
            }
            OnPropertyChanged();
        }

        public bool IsPresented { get => Get(false); set => Set(value); }
        public MasterBehavior MasterBehavior { get => Get(MasterBehavior.Default); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => new[] { master, detail }.Where(p => p != null);

        public override void SendAppearing()
        {
            base.SendAppearing();
            master?.SendAppearing();
            detail?.SendAppearing();
        }

        public override void SendDisappearing()
        {
            master?.SendDisappearing();
            detail?.SendDisappearing();
            base.SendDisappearing();
        }

        public override bool SendBackButtonPressed()
        {
            if (IsPresented ? master.SendBackButtonPressed() : detail.SendBackButtonPressed())
                return true;
            return OnBackButtonPressed();
        }
    }

    public class Application : Element
    {
        Page mainPage;
        Dictionary<string, object> properties;

        public static Application Current { get; set; }

        // Where the platform keeps Properties: a file in the app's files folder.
        public static string PropertiesFile { get; set; }

        // Set by the platform once it shows the application.
        public bool IsAttached { get; private set; }

        public Application()
        {
            Current = this;
            Device.MainThread = SynchronizationContext.Current;
        }

        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                Page old = mainPage;
                mainPage = value;
                Adopt(value);
                if (IsAttached)
                {
                    old?.SendDisappearing();
                    value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public IDictionary<string, object> Properties
        {
            get
            {
                // Every value comes back as a string, since SavePropertiesAsync writes each
                // through Convert.ToString; Xamarin.Forms stores the values serialized and keeps
                // their types.
                if (properties == null)
                {
                    properties = new Dictionary<string, object>();
                    if (PropertiesFile != null && File.Exists(PropertiesFile))
                        foreach (string line in File.ReadAllLines(PropertiesFile))
                        {
                            int i = line.IndexOf('=');
                            properties[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                        }
                }
                return properties;
            }
        }

        public Task SavePropertiesAsync()
        {
            if (PropertiesFile != null)
                File.WriteAllLines(PropertiesFile, Properties.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value))));
            return Task.CompletedTask;
        }

        public override IEnumerable<Element> LogicalChildren => mainPage == null ? Enumerable.Empty<Element>() : new Element[] { mainPage };

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        // The platform's lifecycle.
        public void SendStart()
        {
            IsAttached = true;
            mainPage?.SendAppearing();
            OnStart();
        }

        public void SendSleep()
        {
            OnSleep();
        }

        public void SendResume()
        {
            OnResume();
        }
    }
}

namespace Xamarin.Forms.Internals
{
    // An alert that a page shows; the platform shows it and answers with the button the user taps.
    public class AlertArguments
    {
        /// <summary>
        /// Alerts not yet answered stay here until SetResult; in Xamarin.Forms a page sends each
        /// alert to the platform as a message rather than through a shared list.
        /// </summary>
        public static readonly List<AlertArguments> Open = new List<AlertArguments>();

        readonly TaskCompletionSource<bool> result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Accept { get; private set; }
        public string Cancel { get; private set; }

        internal static Task<bool> Show(string title, string message, string accept, string cancel)
        {
            AlertArguments alert = new AlertArguments { Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (Open)
                Open.Add(alert);
            return alert.result.Task;
        }

        public void SetResult(bool accepted)
        {
            lock (Open)
                Open.Remove(this);
            result.TrySetResult(accepted);
        }
    }
}
