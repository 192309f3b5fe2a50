// The phone: runs the app's Android head on a main thread of its own (Android's UI thread), starts
// the launcher activity, and carries out one command at a time: after each it runs the main loop
// until the app is idle and returns what was printed meanwhile followed by the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace AndroidHost
{
    public sealed class Phone : IDisposable
    {
        /// <summary>How long a command may keep the app busy before the screen is printed anyway.</summary>
        public int IdleTimeoutMs { get; set; } = 30000;

        readonly BlockingCollection<Action> _jobs = new BlockingCollection<Action>();
        readonly List<string> _printed = new List<string>();
        Thread _main;
        MainLoop _loop;
        bool _quit;

        /// <summary>True once the app has ended (its last activity finished, or `quit`).</summary>
        public bool Finished => _quit || Os.Finished;

        /// <summary>Boots the phone with its device data in dataDir (null: the default folder under
        /// the user's home), starts the app and returns the first screen.</summary>
        public string Start(string dataDir = null)
        {
            if (_main != null)
                throw new InvalidOperationException("The phone is already started.");
            HttpWatch.Install();
            StandIn.Phone.DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ellevel-phone"));
            StandIn.Phone.Print = line => { lock (_printed) _printed.Add(line); };
            StandIn.Phone.SetPosition(null, null);
            StandIn.Phone.NextPhoto = null;
            // Android's UI thread runs a looper over its message queue. Here a plain background
            // thread runs the queued jobs in order, and OnMain hands it every Start and Run so the
            // app's code stays on that one thread.
            _main = new Thread(() => { foreach (var job in _jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true, Name = "main" };
            _main.Start();
            return OnMain(() =>
            {
                _loop = new MainLoop();
                _loop.Attach();
                AppWork.MarkMainThread();
                Os.Reset();
                var launcher = Os.FindLauncher(AppAssemblies());
                if (launcher == null)
                    throw new InvalidOperationException("No activity is marked MainLauncher = true.");
                Os.Launch(launcher);
                RunUntilIdle();
                return Output();
            });
        }

        /// <summary>Carries out one command line and returns what was printed, then the screen.</summary>
        public string Run(string command)
        {
            if (_main == null)
                throw new InvalidOperationException("The phone is not started.");
            return OnMain(() =>
            {
                if (Finished)
                    Print("! the app has ended");
                else
                {
                    Execute((command ?? "").Trim());
                    RunUntilIdle();
                }
                return Output();
            });
        }

        public void Dispose()
        {
            _quit = true;
            _jobs.CompleteAdding();
        }

        T OnMain<T>(Func<T> work)
        {
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _jobs.Add(() =>
                {
                    try { result = work(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }

        /// <summary>The app's assemblies beside the program: those built on the Android platform.</summary>
        static IEnumerable<Assembly> AppAssemblies()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                    continue;
                }
                if (assembly.GetReferencedAssemblies().Any(r => r.Name == "Android.StandIn"))
                    yield return assembly;
            }
        }

        void Print(string line)
        {
            StandIn.Phone.Print(line);
        }

        string Output()
        {
            string printed;
            lock (_printed)
            {
                printed = string.Concat(_printed.Select(l => l + "\n"));
                _printed.Clear();
            }
            return printed + (Finished ? "(app closed)\n" : Display.Render());
        }

        /// <summary>Runs the main loop until, for a few turns in a row, nothing is queued, no async
        /// void handler is running (unless it waits for a dialog), no HTTP request is in flight and
        /// no other thread is running the app's work.</summary>
        void RunUntilIdle()
        {
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 4)
            {
                if (Finished)
                    return;
                if (clock.ElapsedMilliseconds > IdleTimeoutMs)
                {
                    Print($"! still busy after {IdleTimeoutMs / 1000} s");
                    return;
                }
                if (_loop.RunOne(5))
                {
                    quiet = 0;
                    continue;
                }
                bool busy = _loop.Queued > 0
                    || (_loop.PendingAsyncVoid > 0 && Screen.Dialogs.Count == 0)
                    || HttpWatch.InFlight > 0
                    || AppWork.Running > 0
                    || ThreadPool.PendingWorkItemCount > 0;
                quiet = busy ? 0 : quiet + 1;
            }
        }

        void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            var dialog = Screen.Dialogs.LastOrDefault();
            switch (verb)
            {
                case "":
                    return;
                case "ok":
                case "cancel":
                case "answer":
                case "choose":
                    AnswerDialog(dialog, verb, rest);
                    return;
                case "back":
                    if (dialog is ActionSheetArguments dismissed)
                        Screen.Answer(dismissed, null);   // Android cancels a sheet with no choice
                    else if (dialog != null)
                        AnswerDialog(dialog, "cancel", "");
                    else
                        Os.Activities.LastOrDefault()?.OnBackPressed();
                    return;
                case "gps":
                    if (rest == "off")
                        StandIn.Phone.SetPosition(null, null);
                    else if (TwoNumbers(rest, out var latitude, out var longitude))
                        StandIn.Phone.SetPosition(latitude, longitude);
                    else
                        Print("! usage: gps LAT LON | gps off");
                    return;
                case "photo":
                    if (!File.Exists(rest))
                        Print($"! no file {rest}");
                    else
                        StandIn.Phone.NextPhoto = Path.GetFullPath(rest);
                    return;
                case "alarm":
                    Os.FireAlarms();
                    return;
                case "push":
                    var bar = rest.IndexOf('|');
                    var title = bar < 0 ? rest : rest.Substring(0, bar);
                    var body = bar < 0 ? "" : rest.Substring(bar + 1);
                    _loop.Post(_ => PushMessages.Deliver(title, body), null);
                    return;
                case "wait":
                    if (!int.TryParse(rest, out var ms))
                    {
                        Print("! usage: wait MS");
                        return;
                    }
                    var clock = Stopwatch.StartNew();
                    while (clock.ElapsedMilliseconds < ms)
                        _loop.RunOne((int)Math.Max(1, ms - clock.ElapsedMilliseconds));
                    return;
                case "quit":
                    _quit = true;
                    return;
            }

            if (dialog != null)
            {
                Print("! a dialog is open: ok, cancel, answer TEXT or choose TEXT");
                return;
            }
            var chain = Display.Chain();
            var target = Display.Target(chain);
            if (target == null)
            {
                Print("! nothing on screen");
                return;
            }
            switch (verb)
            {
                case "type": Type(target, rest); break;
                case "tap": Tap(chain, target, rest); break;
                case "pick": Pick(target, rest); break;
                case "select": Select(target, rest); break;
                case "check": Check(target, rest); break;
                case "refresh": Refresh(target, rest); break;
                case "tab": SwitchTab(chain, rest); break;
                case "menu": ToggleMenu(chain); break;
                case "scan": Scan(target, rest); break;
                default: Print($"! unknown command {verb}"); break;
            }
        }

        static bool TwoNumbers(string text, out double first, out double second)
        {
            var parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            first = second = 0;
            return parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out first)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out second);
        }

        void AnswerDialog(object dialog, string verb, string text)
        {
            if (dialog == null)
            {
                Print("! no dialog is open");
                return;
            }
            switch (dialog)
            {
                case AlertArguments alert:
                    if (verb == "ok")
                        Screen.Answer(alert, alert.Accept != null);
                    else if (verb == "cancel")
                        Screen.Answer(alert, false);
                    else if (verb == "choose" && (text == alert.Accept || text == alert.Cancel))
                        Screen.Answer(alert, text == alert.Accept);
                    else
                        Print($"! the alert has no button {text}");
                    break;
                case PromptArguments prompt:
                    if (verb == "ok" || (verb == "choose" && text == prompt.Accept))
                        Screen.Answer(prompt, prompt.InitialValue ?? "");
                    else if (verb == "cancel" || (verb == "choose" && text == prompt.Cancel))
                        Screen.Answer(prompt, null);
                    else if (verb == "answer")
                        Screen.Answer(prompt, text);
                    else
                        Print($"! the prompt has no button {text}");
                    break;
                case ActionSheetArguments sheet:
                    if (verb == "cancel")
                        Screen.Answer(sheet, sheet.Cancel);
                    else if (verb == "choose" && (text == sheet.Cancel || text == sheet.Destruction || (sheet.Buttons?.Contains(text) ?? false)))
                        Screen.Answer(sheet, text);
                    else
                        Print($"! the action sheet has no button {text}: choose TEXT");
                    break;
            }
        }

        /// <summary>The visible element named name on the page.</summary>
        T Named<T>(Page target, string name) where T : Element
        {
            var element = Display.Visible(target).OfType<T>().FirstOrDefault(e => Display.Name(e) == name);
            if (element == null)
                Print($"! no {typeof(T).Name} {name} on screen");
            else if (!Display.IsEnabled(element))
            {
                Print($"! {name} is disabled");
                return null;
            }
            return element;
        }

        static (string, string) Split(string text)
        {
            var space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1));
        }

        void Type(Page target, string rest)
        {
            var (name, text) = Split(rest);
            var input = Named<InputView>(target, name);
            if (input == null)
                return;
            if (input.IsReadOnly)
                Print($"! {name} is read-only");
            else
                ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
        }

        /// <summary>A button, a toolbar item or a tap gesture (on the element or the nearest one
        /// holding it), found by name first, then by its text or image.</summary>
        void Tap(List<Page> chain, Page target, string what)
        {
            var elements = Display.Toolbar(chain).Cast<Element>().Concat(Display.Visible(target)).ToList();
            var found = elements.FirstOrDefault(e => Display.Name(e) == what)
                ?? elements.FirstOrDefault(e => (e as Button)?.Text == what || (e as Label)?.Text == what
                    || (e as ToolbarItem)?.Text == what || (e is ToolbarItem t && Display.Source(t.IconImageSource) == what)
                    || (e is Image i && Display.Source(i.Source) == what));
            if (found == null)
            {
                Print($"! nothing called {what} on screen");
                return;
            }
            if (!Display.IsEnabled(found))
            {
                Print($"! {what} is disabled");
                return;
            }
            switch (found)
            {
                case ToolbarItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return;
            }
            for (var e = found; e != null && e != target.Parent; e = e.Parent)
            {
                var gesture = Display.Tap(e);
                if (gesture != null)
                {
                    gesture.SendTapped((View)e);
                    return;
                }
            }
            Print($"! {what} cannot be tapped");
        }

        void Pick(Page target, string rest)
        {
            var (name, index) = Split(rest);
            var picker = Named<Picker>(target, name);
            if (picker == null)
                return;
            if (!int.TryParse(index, out var i) || i < 0 || i >= picker.Items.Count)
                Print($"! {name} has no item {index}");
            else
                ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, i);
        }

        void Select(Page target, string rest)
        {
            var (name, index) = Split(rest);
            var list = Named<ListView>(target, name);
            if (list == null)
                return;
            if (!int.TryParse(index, out var i) || i < 0 || i >= Display.Items(list).Count)
                Print($"! {name} has no row {index}");
            else
                list.NotifyRowTapped(i, null);
        }

        void Check(Page target, string name)
        {
            var element = Named<View>(target, name);
            if (element is CheckBox check)
                check.IsChecked = !check.IsChecked;
            else if (element is Xamarin.Forms.Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (element != null)
                Print($"! {name} is not a check box");
        }

        void Refresh(Page target, string name)
        {
            var list = Named<ListView>(target, name);
            if (list == null)
                return;
            if (!list.IsPullToRefreshEnabled || !list.RefreshAllowed)
            {
                Print($"! {name} cannot be pulled to refresh");
                return;
            }
            ((IElementController)list).SetValueFromRenderer(ListView.IsRefreshingProperty, true);
            list.SendRefreshing();
        }

        void SwitchTab(List<Page> chain, string index)
        {
            var tabs = chain.OfType<MultiPage<Page>>().LastOrDefault();
            if (tabs == null)
                Print("! no tabs on screen");
            else if (!int.TryParse(index, out var i) || i < 0 || i >= tabs.Children.Count)
                Print($"! no tab {index}");
            else
                tabs.CurrentPage = tabs.Children[i];
        }

        void ToggleMenu(List<Page> chain)
        {
            var flyout = chain.OfType<FlyoutPage>().FirstOrDefault();
            if (flyout == null)
                Print("! no menu on screen");
            else
                flyout.IsPresented = !flyout.IsPresented;
        }

        void Scan(Page target, string text)
        {
            var scanner = Display.Visible(target).OfType<ZXingScannerView>().FirstOrDefault();
            if (scanner == null)
                Print("! no scanner on screen");
            else if (!scanner.IsScanning)
                Print("! the scanner is not scanning");
            else
                scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
