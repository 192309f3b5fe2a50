// Stand-in of Xamarin.Forms' Android platform: Forms.Init(activity, bundle) installs the platform
// services on the phone's main loop (StandIn.MainLoop), FormsAppCompatActivity.LoadApplication
// puts the app on the phone's screen (StandIn.Screen: pages get Appearing/Disappearing as they
// come and go, alerts/prompts/action sheets wait for the phone's answer) and its OnBackPressed
// asks the page on screen before finishing; Xamarin.FormsMaps.Init has nothing to set up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity given to Init.</summary>
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            StandIn.Screen.Init();
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            StandIn.Screen.Show(application);
        }

        /// <summary>The page on screen gets the back button first (NavigationPage pops,
        /// MasterDetailPage closes its menu, a page may handle it); if nothing does, the activity
        /// finishes.</summary>
        public override void OnBackPressed()
        {
            if (!StandIn.Screen.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }
}

namespace StandIn
{
    /// <summary>What the phone's screen shows of the Forms app.</summary>
    public static class Screen
    {
        static readonly object Subscriber = new object();
        static readonly object Marker = new object();
        static readonly ConditionalWeakTable<Page, object> Hooked = new ConditionalWeakTable<Page, object>();
        static List<Page> _visible = new List<Page>();
        static int _changePosted;

        public static Application App { get; private set; }

        /// <summary>The pages on screen: the top modal page (or MainPage) down through its current
        /// pages, the menu while it is open, then the popups.</summary>
        public static IReadOnlyList<Page> Visible => _visible;

        /// <summary>Open dialogs (AlertArguments, PromptArguments, ActionSheetArguments), the top
        /// one last.</summary>
        public static List<object> Dialogs { get; } = new List<object>();

        /// <summary>The popups above the pages, bottom first (set by the popup library's Init).</summary>
        public static Func<IEnumerable<Page>> Popups { get; set; } = () => Enumerable.Empty<Page>();

        /// <summary>The page the back button and the screen start from.</summary>
        public static Page Root
        {
            get
            {
                var modal = App?.NavigationProxy.ModalStack;
                return modal != null && modal.Count > 0 ? modal[modal.Count - 1] : App?.MainPage;
            }
        }

        internal static void Init()
        {
            var loop = MainLoop.Instance;
            Device.PlatformServices = new PlatformServices(loop);
            Device.Info = new PhoneDeviceInfo();
            // Always Phone here; Forms on Android picks Tablet when the smallest screen width is
            // 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();

            Dialogs.Clear();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, args) => Dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(args));
        }

        internal static void Show(Application app)
        {
            App = app;
            _visible = new List<Page>();
            app.PropertyChanged += (sender, e) =>
            {
                if (sender == App && e.PropertyName == nameof(Application.MainPage))
                    Changed();
            };
            app.ModalPushed += (sender, e) => Changed();
            app.ModalPopped += (sender, e) => Changed();
            app.DescendantAdded += (sender, e) => Enable(e.Element);
            app.SendStart();
            Update();
        }

        /// <summary>Something on screen changed: the pages are worked out again after the current
        /// callback.</summary>
        public static void Changed()
        {
            if (Interlocked.Exchange(ref _changePosted, 1) == 0)
                MainLoop.Instance.Post(_ => Update(), null);
        }

        /// <summary>Answers the dialog: true/false for an alert, the text (or null) for a prompt,
        /// the button text for an action sheet.</summary>
        public static void Answer(object dialog, object result)
        {
            Dialogs.Remove(dialog);
            switch (dialog)
            {
                case AlertArguments alert: alert.SetResult((bool)result); break;
                case PromptArguments prompt: prompt.SetResult((string)result); break;
                case ActionSheetArguments sheet: sheet.SetResult((string)result); break;
            }
        }

        internal static bool SendBackButtonPressed()
        {
            return Root?.SendBackButtonPressed() ?? false;
        }

        static void Update()
        {
            Interlocked.Exchange(ref _changePosted, 0);
            if (App?.MainPage == null)
                return;
            var popups = Popups().ToList();
            foreach (var page in new[] { App.MainPage }.Concat(App.NavigationProxy.ModalStack).Concat(popups))
                foreach (var element in Tree(page))
                    Enable(element);

            var now = OnScreen(Root).Concat(popups).ToList();
            var old = _visible;
            _visible = now;
            foreach (var page in Enumerable.Reverse(old).Where(p => !now.Contains(p)))
                page.SendDisappearing();
            foreach (var page in now.Where(p => !old.Contains(p)))
                page.SendAppearing();
        }

        /// <summary>Marks the element as having a platform (dialogs wait for it) and watches pages
        /// for navigation changes.</summary>
        static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
                visual.IsPlatformEnabled = true;
            if (element is Page page && !Hooked.TryGetValue(page, out _))
            {
                Hooked.Add(page, Marker);
                page.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout"
                        || e.PropertyName == "Master" || e.PropertyName == "IsPresented")
                        Changed();
                };
                if (page.Parent == null || page.Parent is Application)
                    page.DescendantAdded += (sender, e) => Enable(e.Element);
                // As Android's navigation renderer does, a pop ends after the page's transition,
                // a turn of the main loop later, so a push made meanwhile follows it.
                if (page is NavigationPage navigation)
                    navigation.PopRequested += (sender, e) =>
                    {
                        var done = new TaskCompletionSource<bool>();
                        MainLoop.Instance.Post(_ => done.SetResult(true), null);
                        e.Task = done.Task;
                    };
            }
        }

        static IEnumerable<Element> Tree(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                foreach (var descendant in Tree(child))
                    yield return descendant;
        }

        static IEnumerable<Page> OnScreen(Page page)
        {
            if (page == null)
                yield break;
            yield return page;
            IEnumerable<Page> inner;
            switch (page)
            {
                case NavigationPage navigation: inner = OnScreen(navigation.CurrentPage); break;
                case MultiPage<Page> multi: inner = OnScreen(multi.CurrentPage); break;
                case FlyoutPage flyout: inner = (flyout.IsPresented ? OnScreen(flyout.Flyout) : Enumerable.Empty<Page>()).Concat(OnScreen(flyout.Detail)); break;
                default: inner = Enumerable.Empty<Page>(); break;
            }
            foreach (var p in inner)
                yield return p;
        }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes: 1080 by 1920 pixels at a scale of 3 gives 360 by 640 units. Forms on
        /// Android reads these from the actual display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Each device style key maps to an empty Label style here, so text using them gets no
            // theme font or color, unlike Forms on Android, which fills them from the theme's text
            // appearances.
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                                        Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey, Device.Styles.CaptionStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    sealed class LoopTicker : Ticker
    {
        readonly MainLoop _loop;
        Timer _timer;

        public LoopTicker(MainLoop loop) { _loop = loop; }

        /// <summary>
        /// Frames come from a 16 ms timer posted to the main loop, about 60 a second, and not from
        /// the display's frame timing as on Android.
        /// </summary>
        protected override void EnableTimer() => _timer = new Timer(_ => _loop.Post(__ => SendSignals(), null), null, 0, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class DirectoryStore : IIsolatedStorageFile
    {
        static string P(string path)
        {
            var root = Path.Combine(Phone.DataDir, "isolated");
            Directory.CreateDirectory(root);
            return Path.Combine(root, path);
        }

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop _loop;

        public PlatformServices(MainLoop loop) { _loop = loop; }

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here; on Android, Forms follows the system's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new LoopTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Hex(SHA256.Create(), input);
        public string GetMD5Hash(string input) => Hex(MD5.Create(), input);
        public Color GetNamedColor(string name) => Color.Default;
        public IIsolatedStorageFile GetUserStoreForApplication() => new DirectoryStore();
        /// <summary>
        /// Only prints the address in this stub; on Android it starts a view intent that opens the
        /// link in another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Print("open " + uri);
        public void QuitApplication() => Os.FinishAll();

        static string Hex(HashAlgorithm algorithm, string input)
        {
            using (algorithm)
                return BitConverter.ToString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 18;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// cancellationToken is ignored here, so a cancelled load still downloads the whole body
        /// into memory; Forms on Android passes the token to its HttpClient call.
        /// </summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(__ => { if (!callback()) timer.Dispose(); }, null), null, interval, interval);
        }

        /// <summary>Rough text metrics, enough for layout to give sizes.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Example: a 12-character label gets a width of min(widthConstraint, max(40, 96)) = 96
            // and a height of 40 whatever its font, whereas the Android renderers measure the
            // native view.
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            var size = new Size(Math.Min(widthConstraint, Math.Max(40, text.Length * 8)), 40);
            return new SizeRequest(size, size);
        }
    }
}
