// Stand-in for the phone (the Android head and the Xamarin.Forms platform, which are not built
// here): the main-thread loop, the platform services Xamarin.Forms needs before any page can be
// made, the phone-sized display, and the platform's IExport.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WindZero.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace WindZero.Host
{
    /// <summary>
    /// The phone's main thread: a queue of work run one item at a time, so awaits and
    /// BeginInvokeOnMainThread come back to it.
    /// </summary>
    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; private set; }
        public Exception Crash { get; private set; }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (Action work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // An exception on the main thread ends the app, as on a phone.
                    Crash = e;
                    queue.CompleteAdding();
                }
            }
        }

        public void Quit() => queue.CompleteAdding();
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop)
        {
            this.loop = loop;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

        /// <summary>
        /// The theme is always Light in this stub, whereas Xamarin.Forms on Android reports the
        /// phone's light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 20;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Fetching a URI always throws NotSupportedException in this stub; Xamarin.Forms on
        /// Android downloads the stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// This stub throws instead of returning the app's isolated storage, as Xamarin.Forms on
        /// Android does.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Opening a URI does nothing in this stub, unlike Android, where Xamarin.Forms hands the
        /// URI to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) { }

        public void QuitApplication() => loop.Quit();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null), null, interval, interval);
        }

        /// <summary>
        /// What a native control would ask for: text about 0.55 of the font size wide a character.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    return TextSize(label.Text ?? label.FormattedText?.ToString() ?? "", label.FontSize, widthConstraint, 0);
                case Button button:
                    return TextSize(button.Text ?? "", button.FontSize, widthConstraint, 16);
                case Entry entry:
                    return new SizeRequest(new Size(100, entry.FontSize * 1.3 + 16));
                case Picker picker:
                    return new SizeRequest(new Size(100, picker.FontSize * 1.3 + 16));
                case Switch _:
                    return new SizeRequest(new Size(50, 30));
                // Controls other than the ones above get a fixed 100 x 44 size in this stub, not a
                // size measured by a native control.
                default:
                    return new SizeRequest(new Size(100, 44));
            }
        }

        static SizeRequest TextSize(string text, double fontSize, double widthConstraint, double padding)
        {
            if (fontSize <= 0)
                fontSize = 14;
            double width = text.Length * fontSize * 0.55 + padding * 2;
            int lines = 1;
            if (!double.IsInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                lines = (int)Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, lines * fontSize * 1.3 + padding));
        }
    }

    class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer() =>
            timer = new Timer(_ => loop.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    /// <summary>
    /// A phone of 1080 x 1920 pixels at density 3.
    /// </summary>
    class PhoneInfo : DeviceInfo
    {
        public const double Density = 3;
        public const double PixelWidth = 1080;
        public const double PixelHeight = 1920;

        public override Size PixelScreenSize => new Size(PixelWidth, PixelHeight);

        public override Size ScaledScreenSize => new Size(PixelWidth / Density, PixelHeight / Density);

        public override double ScalingFactor => Density;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The platform's export: copies the file into the folder that the setting EXPORT_DIR names,
    /// under the name it is given; without that folder the export fails.
    /// </summary>
    class Export : IExport
    {
        public bool IsPermissionNeeded() => true;

        public bool ExportFile(string inputFileName, string outputFileName)
        {
            string folder = Environment.GetEnvironmentVariable("EXPORT_DIR");
            try
            {
                if (string.IsNullOrEmpty(folder))
                    return false;
                Directory.CreateDirectory(folder);
                File.Copy(inputFileName, Path.Combine(folder, outputFileName), true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
