/*
 * Phone stand-in (a device stand-in): the phone itself. Sets up the platform as Android's Forms.Init does,
 * starts the app on its main thread like the Android head, follows which pages are shown (rendered state,
 * Appearing/Disappearing), keeps the modal stack, shows dialogs, and runs the typed commands.
 * Usage: var phone = new Phone(folder); phone.Start(() => new App(), app => ...); string screen = phone.Do("tap Sign in");
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public partial class Phone : IDisposable
    {
        readonly List<string> notices = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly Modals modals = new Modals();
        List<Page> shown = new List<Page>();
        Action<Uri> opened;

        public Phone(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Loop = new MainLoop();
            Loop.Error = e => Report(e);
            Loop.AfterWork = FollowPages;
            Loop.IsWaitingForUser = () => dialogs.Count > 0;
            Loop.IsBusyElsewhere = () => Clinical6SDK.Services.Clinical6BaseService.InFlight > 0;
        }

        public string DataFolder { get; }

        public MainLoop Loop { get; }

        public Application App { get; private set; }

        // Longest wait for the app to become idle after a command.
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(20);

        // Exceptions thrown by app code on the main thread, oldest first.
        public List<Exception> Errors { get; } = new List<Exception>();

        // True after the quit command.
        public bool Quitting { get; private set; }

        // Extra work that keeps the app busy (e.g. HTTP requests in flight); checked on the main thread.
        public Func<bool> IsBusyElsewhere
        {
            get => Loop.IsBusyElsewhere;
            set => Loop.IsBusyElsewhere = value;
        }

        string NetworkOffFile => Path.Combine(DataFolder, "network-off");

        // Switches the phone's network; the setting is kept in the phone's folder.
        public void SetNetwork(bool on)
        {
            Directory.CreateDirectory(DataFolder);
            if (on)
                File.Delete(NetworkOffFile);
            else
                File.WriteAllText(NetworkOffFile, "off");
            Xamarin.Essentials.Connectivity.SetNetworkAccess(on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
        }

        Page Root => modals.Pages.LastOrDefault() ?? App?.MainPage;

        public void Start(Func<Application> createApp, Action<Application> createMainPage = null)
        {
            Directory.CreateDirectory(DataFolder);
            Xamarin.Essentials.SecureStorage.Folder = DataFolder;
            opened = uri => Notice("* opened " + uri);
            Xamarin.Essentials.Launcher.Opened += opened;
            // The phone's network stays as the user left it, across starts.
            Xamarin.Essentials.Connectivity.Reset(File.Exists(NetworkOffFile) ? Xamarin.Essentials.NetworkAccess.None : Xamarin.Essentials.NetworkAccess.Internet);
            var services = new PhonePlatformServices(Loop, DataFolder, Notice);
            LoadReferences(createApp.Method.Module.Assembly, services.Assemblies);
            Device.PlatformServices = services;
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            Ticker.SetDefault(null);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore(DataFolder));
            RegisterDeviceStandIns();
            Loop.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, args) => ShowAlert(args));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, args) => ShowActionSheet(args));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt", (page, args) => ShowPrompt(args));
                try
                {
                    App = createApp();
                    App.NavigationProxy.Inner = modals;
                    createMainPage?.Invoke(App);
                    App.SendStart();
                }
                catch (Exception e)
                {
                    Report(e);
                }
                FollowPages();
            });
            Loop.WaitIdle(MaxWait);
        }

        static void LoadReferences(Assembly assembly, List<Assembly> loaded)
        {
            if (loaded.Contains(assembly))
                return;
            loaded.Add(assembly);
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
                    continue;
                try
                {
                    LoadReferences(Assembly.Load(name), loaded);
                }
                catch (Exception)
                {
                    // Not shipped beside the program: nothing to scan in it.
                }
            }
        }

        // Runs one command, waits until the app is idle and returns what happened and the screen.
        public string Do(string command)
        {
            command = command.Trim();
            if (command.Length == 0 || command.StartsWith("#"))
                return null;
            string message = null;
            try
            {
                if (command.Split(' ')[0].ToLowerInvariant() == "wait")
                {
                    double.TryParse(command.Substring(4).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds);
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                }
                else
                    message = Loop.Invoke(() => Execute(command));
                if (!Loop.WaitIdle(MaxWait))
                    Notice("(the app is still busy after " + MaxWait.TotalSeconds + " s)");
                var screen = Screen();
                return message == null ? screen : message + Environment.NewLine + screen;
            }
            catch (TimeoutException e)
            {
                return "! error: " + e.Message;
            }
        }

        // The phone's terminal: prints the screen, then runs one command a line until the end of input or "quit".
        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Screen());
            string line;
            while (!Quitting && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                output.WriteLine(Environment.NewLine + ">>> " + line);
                output.Flush();
                output.WriteLine(Do(line));
                output.Flush();
            }
            if (!Quitting)
                Do("quit");
        }

        // The screen as text, with anything that happened since the last screen (errors, opened links) above it.
        public string Screen()
        {
            string screen;
            try
            {
                screen = Loop.Invoke(() => new Screen(Root, dialogs.LastOrDefault()).ToString());
            }
            catch (Exception e)
            {
                Report(e);
                screen = "(the screen could not be drawn)";
            }
            lock (notices)
            {
                var text = string.Join(Environment.NewLine, notices.Append(screen));
                notices.Clear();
                return text;
            }
        }

        public void Notice(string text)
        {
            lock (notices)
                notices.Add(text);
        }

        void Report(Exception e)
        {
            while ((e is AggregateException || e is TargetInvocationException) && e.InnerException != null)
                e = e.InnerException;
            Errors.Add(e);
            var frame = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Notice("! error: " + e.GetType().Name + ": " + e.Message + (frame != null ? " (" + frame + ")" : ""));
        }

        // After each piece of work: pages that came into view are rendered and appear, pages that left disappear.
        void FollowPages()
        {
            var now = new List<Page>();
            PhoneHost.Screen.CollectPages(Root, now, false);
            // A page whose content changed size is laid out again, as the platform does on MeasureInvalidated.
            foreach (var page in relayout.Where(p => now.Contains(p) && !(p is IPageContainer<Page> || p is FlyoutPage)).ToList())
                Safe(() => LayoutAll(page));
            relayout.Clear();
            if (now.SequenceEqual(shown))
                return;
            var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
            var come = now.Where(p => !shown.Contains(p)).ToList();
            shown = now;
            foreach (var page in come)
            {
                Safe(() => PhoneHost.Screen.MarkRendered(page));
                page.MeasureInvalidated -= PageMeasureInvalidated;
                page.MeasureInvalidated += PageMeasureInvalidated;
            }
            foreach (var page in gone)
                Safe(page.SendDisappearing);
            foreach (var page in come)
                Safe(page.SendAppearing);
            // The root page gets the whole scaled screen; on a phone the status bar takes a strip
            // at the top of it.
            var screen = new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height);
            if (now.Count > 0)
                Safe(() => now[0].Layout(screen));
            // A page shown inside another gets the screen, as its platform view does.
            foreach (var page in come.Where(p => p.Width <= 0))
                Safe(() => page.Layout(screen));
        }

        readonly HashSet<Page> relayout = new HashSet<Page>();

        void PageMeasureInvalidated(object sender, EventArgs e) => relayout.Add((Page)sender);

        // Lays out the page and every layout in it again, top down, so views added since get their size.
        static void LayoutAll(Element element)
        {
            if (element is Page page && page.Width > 0)
                page.ForceLayout();
            else if (element is Layout layout && layout.Width > 0)
                layout.ForceLayout();
            foreach (var child in element.LogicalChildren.OfType<VisualElement>().Where(v => !(v is Page)).ToList())
                LayoutAll(child);
        }

        void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        void ShowAlert(AlertArguments args)
        {
            var dialog = new Dialog { Title = args.Title, Message = args.Message, Dismiss = () => args.SetResult(false) };
            if (args.Cancel != null)
                dialog.Buttons.Add((args.Cancel, () => args.SetResult(false)));
            if (args.Accept != null)
                dialog.Buttons.Add((args.Accept, () => args.SetResult(true)));
            dialogs.Add(dialog);
        }

        void ShowActionSheet(ActionSheetArguments args)
        {
            var dialog = new Dialog { Title = args.Title, Dismiss = () => args.SetResult(args.Cancel) };
            foreach (var text in (args.Buttons ?? Enumerable.Empty<string>()).Append(args.Destruction).Append(args.Cancel).Where(t => t != null))
                dialog.Buttons.Add((text, () => args.SetResult(text)));
            dialogs.Add(dialog);
        }

        void ShowPrompt(PromptArguments args)
        {
            var dialog = new Dialog { Title = args.Title, Message = args.Message, IsPrompt = true, Placeholder = args.Placeholder, Input = args.InitialValue ?? "" };
            dialog.Dismiss = () => args.SetResult(null);
            dialog.Buttons.Add((args.Cancel, dialog.Dismiss));
            dialog.Buttons.Add((args.Accept, () => args.SetResult(dialog.Input)));
            dialogs.Add(dialog);
        }

        bool disposed;

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            try
            {
                Loop.Invoke(() =>
                {
                    MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
                    MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
                    MessagingCenter.Unsubscribe<Page, PromptArguments>(this, "Xamarin.SendPrompt");
                });
            }
            finally
            {
                Xamarin.Essentials.Launcher.Opened -= opened;
                Loop.Dispose();
            }
        }

        // The phone's own modal stack, as Android's platform keeps it behind Application.NavigationProxy.
        class Modals : INavigation
        {
            public List<Page> Pages { get; } = new List<Page>();

            public IReadOnlyList<Page> ModalStack => Pages.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// The animated flag is ignored here and the page is on the stack at once; on Android
            /// it chooses whether the modal page comes in with a transition.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                Pages.Add(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            /// <summary>
            /// As with pushing, the animated flag is ignored here.
            /// </summary>
            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Pages.LastOrDefault();
                if (page != null)
                    Pages.Remove(page);
                return Task.FromResult(page);
            }

            static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PushAsync(Page page) => throw NotGlobal();

            public Task PushAsync(Page page, bool animated) => throw NotGlobal();

            public Task<Page> PopAsync() => throw NotGlobal();

            public Task<Page> PopAsync(bool animated) => throw NotGlobal();

            public Task PopToRootAsync() => throw NotGlobal();

            public Task PopToRootAsync(bool animated) => throw NotGlobal();

            public void InsertPageBefore(Page page, Page before) => throw NotGlobal();

            public void RemovePage(Page page) => throw NotGlobal();
        }
    }
}
