/*
 * Phone stand-in (a device stand-in): what Android's Forms.Init provides. The platform services (main thread,
 * timers, sizes, streams, storage, links), the device info, the animation ticker, the system styles and the
 * store of Application.Properties (a JSON file in the phone's folder).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    public class PhonePlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly string folder;
        readonly Action<string> notice;

        public PhonePlatformServices(MainLoop loop, string folder, Action<string> notice)
        {
            this.loop = loop;
            this.folder = folder;
            this.notice = notice;
        }

        public List<Assembly> Assemblies { get; } = new List<Assembly> { typeof(Xamarin.Forms.Xaml.Extensions).Assembly };

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is always Light here, while Android's services report the device's current
        /// night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new PhoneTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Concat(Assemblies).Distinct().ToArray();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public string GetMD5Hash(string input) => GetHash(input);

        // Android's sizes for Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new double[] { 14, 10, 14, 17, 22, 16, 14, 24, 16, 12 }[(int)size];

        /// <summary>
        /// Every name gives Color.Default here, whereas Android's services map the platform's named
        /// colors to real colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(folder, "isolated"));

        /// <summary>
        /// Only a notice is written; Android would open the address in another app, but nothing is
        /// launched here.
        /// </summary>
        public void OpenUriAction(Uri uri) => notice("* opened " + uri);

        public void QuitApplication() => notice("> the app asked to quit");

        // A rough text measure: 8 points a character, 20 a line; controls with a frame are 44 high.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view is Label l ? l.FormattedText?.ToString() ?? l.Text : view is Button b ? b.Text : view is Entry e ? e.Text ?? e.Placeholder : null;
            double width = Math.Max(40, (text?.Length ?? 0) * 8 + (view is Button ? 32 : 0));
            double lines = 1;
            // Android measures the native view, but here the size comes from the text alone: a
            // 30-character label under a 100-wide constraint is 240 wide, so it wraps to ceil(2.4)
            // = 3 lines and measures 100 by 60.
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            var size = new Size(width, view is Label ? 20 * lines : 44);
            return new SizeRequest(size, new Size(40, 20));
        }
    }

    public class PhoneDeviceInfo : DeviceInfo
    {
        public PhoneDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// The sizes are fixed at 720 by 1280 pixels, scale 2, always portrait, while Android's
        /// DeviceInfo reads the real display and follows rotation.
        /// </summary>
        public override Size PixelScreenSize => new Size(720, 1280);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 2;
    }

    // Drives animations in real time on the main thread, about 60 signals a second while any run.
    public class PhoneTicker : Ticker
    {
        readonly MainLoop loop;
        int generation;

        public PhoneTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            int mine = ++generation;
            loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (mine != generation)
                    return false;
                SendSignals();
                return mine == generation;
            });
        }

        protected override void DisableTimer() => generation++;
    }

    public class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    // The system styles a platform hands to every Application (Device.Styles keys); plain empty label styles here.
    public class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
            {
                resources[key] = new Style(typeof(Label));
            }
            return resources;
        }
    }

    // Application.Properties as a JSON file: each value is kept with its type so an int comes back an int.
    // Reads and writes the file directly, so it never needs the main thread.
    public class PropertiesStore : IDeserializer
    {
        readonly string file;

        public PropertiesStore(string folder)
        {
            file = Path.Combine(folder, "properties.json");
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> values = new Dictionary<string, object>();
            lock (this)
            {
                if (File.Exists(file))
                {
                    foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(file)))
                    {
                        var type = pair.Value[0] == null ? null : Type.GetType(pair.Value[0]);
                        values[pair.Key] = type == null ? null : JsonConvert.DeserializeObject(pair.Value[1], type);
                    }
                }
            }
            return Task.FromResult(values);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var values = properties.ToDictionary(p => p.Key, p => new[] { TypeName(p.Value?.GetType()), JsonConvert.SerializeObject(p.Value) });
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
            return Task.CompletedTask;
        }

        static string TypeName(Type type) => type == null ? null : type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName;
    }
}
