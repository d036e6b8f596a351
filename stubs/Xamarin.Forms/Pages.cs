// Stand-in for Xamarin.Forms' pages and navigation: Page (alerts, action sheets, appearing, back button),
// ContentPage, NavigationPage (a real page stack), INavigation, Application (Current, MainPage, Resources, the
// modal stack and the lifecycle the platform drives), and the iOS platform configuration that does nothing here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        void InsertPageBefore(Page page, Page before);
        void RemovePage(Page page);
    }

    // An element's Navigation: the stack of the NavigationPage it is in, and the application's modal stack.
    sealed class NavigationProxy : INavigation
    {
        readonly Element owner;

        public NavigationProxy(Element owner)
        {
            this.owner = owner;
        }

        NavigationPage NavigationPage
        {
            get
            {
                for (var element = owner; element != null; element = element.Parent)
                {
                    if (element is NavigationPage navigationPage)
                        return navigationPage;
                }
                return null;
            }
        }

        NavigationPage Required => NavigationPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => NavigationPage?.Pages ?? (owner is Page page ? new[] { page } : new Page[0]);
        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new Page[0];

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            // The animated flag is ignored, and the page is pushed and sent its appearing call
            // before the already completed task is returned. The library's task completes only
            // after the transition.
            Required.Push(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => Task.FromResult(Required.Pop());

        public Task PushModalAsync(Page page)
        {
            Application.Current.PushModal(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => Task.FromResult(Application.Current.PopModal());

        public void InsertPageBefore(Page page, Page before) => Required.InsertPageBefore(page, before);

        public void RemovePage(Page page) => Required.RemovePage(page);
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, cancel).Result;

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await Alert.Show(title, message, cancel, accept).Result == accept;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var choices = new List<string>();
            if (destruction != null)
                choices.Add(destruction);
            choices.AddRange(buttons ?? new string[0]);
            return Alert.Show(title, null, cancel, choices.ToArray()).Result;
        }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed() => false;

        // Called when the page comes on screen / leaves it (pushes, pops, MainPage swaps, application start).
        public virtual void SendAppearing() => OnAppearing();

        public virtual void SendDisappearing() => OnDisappearing();

        // The device's back key: true when the page handled it.
        public bool SendBackButtonPressed() => OnBackButtonPressed();
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
            propertyChanged: (b, o, n) => ((Element)b).Adopt((Element)n));

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (Content != null)
                    yield return Content;
            }
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);

        readonly List<Page> pages = new List<Page>();

        public NavigationPage(Page root)
        {
            pages.Add(root);
            Adopt(root);
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage => pages[pages.Count - 1];
        public Page RootPage => pages[0];
        internal IReadOnlyList<Page> Pages => pages.ToList();

        public override IEnumerable<Element> LogicalChildren => pages.ToList();

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);

        bool IsShown => Application.Current?.IsShown(this) == true;

        internal void Push(Page page)
        {
            var shown = IsShown;
            if (shown)
                CurrentPage.SendDisappearing();
            pages.Add(page);
            Adopt(page);
            if (shown)
                page.SendAppearing();
        }

        internal Page Pop()
        {
            if (pages.Count < 2)
                return null;
            var page = CurrentPage;
            var shown = IsShown;
            if (shown)
                page.SendDisappearing();
            pages.RemoveAt(pages.Count - 1);
            page.Parent = null;
            if (shown)
                CurrentPage.SendAppearing();
            return page;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            // A before page that is not in the stack makes IndexOf give -1, and Insert then throws
            // ArgumentOutOfRangeException. Xamarin.Forms' NavigationPage throws ArgumentException
            // in that case.
            pages.Insert(pages.IndexOf(before), page);
            Adopt(page);
        }

        internal void RemovePage(Page page)
        {
            // Removing the root page while it is also the current page does nothing here, because
            // Pop returns null for a stack of one, while Xamarin.Forms throws
            // InvalidOperationException. Removing a page that is not in the stack only clears its
            // Parent here, where the library throws ArgumentException.
            if (page == CurrentPage)
            {
                Pop();
                return;
            }
            pages.Remove(page);
            page.Parent = null;
        }

        public override void SendAppearing() => CurrentPage.SendAppearing();

        public override void SendDisappearing() => CurrentPage.SendDisappearing();

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage.SendBackButtonPressed())
                return true;
            return Pop() != null;
        }
    }

    public class Application : Element
    {
        readonly List<Page> modalStack = new List<Page>();
        Page mainPage;
        ResourceDictionary resources;
        bool started;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (started)
                    VisiblePage?.SendDisappearing();
                foreach (var modal in modalStack)
                    modal.Parent = null;
                modalStack.Clear();
                mainPage = value;
                Adopt(value);
                if (started)
                    value?.SendAppearing();
            }
        }

        public IReadOnlyList<Page> ModalStack => modalStack.ToList();

        // The page on screen: the top modal page, else MainPage.
        public Page VisiblePage => modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (mainPage != null)
                    yield return mainPage;
                foreach (var modal in modalStack.ToList())
                    yield return modal;
            }
        }

        internal bool IsShown(Page page) => started && VisiblePage == page;

        internal void PushModal(Page page)
        {
            if (started)
                VisiblePage?.SendDisappearing();
            modalStack.Add(page);
            Adopt(page);
            if (started)
                page.SendAppearing();
        }

        internal Page PopModal()
        {
            if (modalStack.Count == 0)
                return null;
            var page = modalStack[modalStack.Count - 1];
            if (started)
                page.SendDisappearing();
            modalStack.RemoveAt(modalStack.Count - 1);
            page.Parent = null;
            if (started)
                VisiblePage?.SendAppearing();
            return page;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        // The platform's lifecycle calls: start (then the main page appears), sleep, resume.
        public void SendStart()
        {
            OnStart();
            started = true;
            VisiblePage?.SendAppearing();
        }

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();

        // The device's back key: the visible page first, then the modal stack; false when nothing took it
        // (the activity would close).
        public bool SendBackButtonPressed()
        {
            var page = VisiblePage;
            if (page == null)
                return false;
            if (page.SendBackButtonPressed())
                return true;
            return modalStack.Count > 0 && PopModal() != null;
        }
    }

    // An open alert, action sheet or prompt; the device runner or a test reads it and answers it.
    public sealed class Alert
    {
        static readonly List<Alert> open = new List<Alert>();
        readonly TaskCompletionSource<string> answer = new TaskCompletionSource<string>();

        Alert(string title, string message, string cancel, string[] buttons, bool isPrompt)
        {
            Title = title;
            Message = message;
            Cancel = cancel;
            Buttons = buttons.Where(b => b != null).ToList();
            IsPrompt = isPrompt;
        }

        // Raised when an alert opens (on the thread that opened it).
        public static event Action<Alert> Opened;

        // The alerts open now, oldest first; Current is the one the user sees.
        public static IReadOnlyList<Alert> Open
        {
            get
            {
                lock (open)
                    return open.ToList();
            }
        }

        public static Alert Current => Open.FirstOrDefault();

        public string Title { get; }
        public string Message { get; }
        public string Cancel { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool IsPrompt { get; }

        // A prompt's text, typed before answering.
        public string Text { get; set; }

        // Completes with the text of the button pressed.
        public Task<string> Result => answer.Task;

        // Opens an alert (DisplayAlert, DisplayActionSheet, and the dialog stand-ins use it).
        public static Alert Show(string title, string message, string cancel, params string[] buttons) => Show(title, message, cancel, false, buttons);

        public static Alert Show(string title, string message, string cancel, bool isPrompt, params string[] buttons)
        {
            var alert = new Alert(title, message, cancel, buttons ?? new string[0], isPrompt);
            lock (open)
                open.Add(alert);
            Opened?.Invoke(alert);
            return alert;
        }

        // Presses a button: one of Buttons, or Cancel.
        public void Answer(string button)
        {
            if (button != Cancel && !Buttons.Contains(button))
                throw new ArgumentException($"The alert has no button \"{button}\"");
            lock (open)
                open.Remove(this);
            answer.TrySetResult(button);
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public interface IConfigPlatform
    {
    }

    public sealed class iOS : IConfigPlatform
    {
    }
}

namespace Xamarin.Forms
{
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element)
        {
            Element = element;
        }

        public TElement Element { get; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    using FormsPage = Xamarin.Forms.Page;

    // iOS only: kept as a value, nothing on Android reads it.
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);

        public static IPlatformElementConfiguration<iOS, FormsPage> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsPage> config, bool value)
        {
            SetUseSafeArea(config.Element, value);
            return config;
        }
    }
}
