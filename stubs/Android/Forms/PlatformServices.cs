// Stand-in for Xamarin.Forms.Platform.Android's platform services (AndroidPlatformServices, the ticker, the system
// resources, DeviceInfo and the Application.Properties store): the same jobs done headless on the MainLoop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// Always Light in this stub, unlike Forms on Android, which gives Dark when the system is
        /// in night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        // The sizes Forms uses on Android (sp).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
        }

        /// <summary>
        /// Throws in this stub, unlike Forms on Android, which returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no image cache headless");

        /// <summary>
        /// Only records the URI in Headless.OpenedUris, whereas Forms on Android starts an activity
        /// to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Headless.OpenedUris.Add(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication() => Headless.QuitRequested = true;

        // Nothing is drawn: a view asks for the size of one line of text.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    // Forms animations tick every 16 ms on the UI thread, as Android's Choreographer does.
    internal sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary in this stub, unlike Forms on Android, which fills it with
        /// the Device.Styles entries such as TitleStyle and BodyStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The screen of the phone the app runs on (Android.StandIn.Phone holds its pixels and density).
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize =>
            new Size(global::Android.StandIn.Phone.ScreenWidthPixels, global::Android.StandIn.Phone.ScreenHeightPixels);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => global::Android.StandIn.Phone.Density;
    }

    // Application.Properties kept in a file in the app's data folder, as Android's Deserializer does.
    internal sealed class Deserializer : IDeserializer
    {
        const string FileName = "PropertyStore.forms";

        static string PathName => System.IO.Path.Combine(global::Android.StandIn.Phone.DataDir, FileName);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = null;
            if (File.Exists(PathName))
            {
                using var reader = XmlDictionaryReader.CreateBinaryReader(File.OpenRead(PathName), XmlDictionaryReaderQuotas.Max);
                result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(reader);
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(global::Android.StandIn.Phone.DataDir);
            using (var stream = File.Create(PathName + ".tmp"))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(writer, new Dictionary<string, object>(properties));
            File.Move(PathName + ".tmp", PathName, true);
            return Task.CompletedTask;
        }
    }
}
