// Stand-in for the phone's Xamarin.Forms platform: main-thread loop, platform services, device info.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Forms
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread loop;

        public static Size ScreenSize = new Size(1024, 600);

        public static bool OnLoop => Thread.CurrentThread == loop;

        public static void Post(Action action) => queue.Add(action);

        public static T Invoke<T>(Func<T> func)
        {
            if (OnLoop)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Init()
        {
            lock (queue)
            {
                if (loop != null)
                {
                    return;
                }
                loop = new Thread(Run) { IsBackground = true, Name = "main" };
                loop.Start();
            }
            Invoke(() =>
            {
                Device.PlatformServices = new Platform();
                Device.Info = new Info();
                Device.SetIdiom(TargetIdiom.Tablet);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                return 0;
            });
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("error: " + e);
                }
            }
        }

        public static void SetSize(double width, double height)
        {
            ScreenSize = new Size(width, height);
            Device.Info.CurrentOrientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Forms.Post(() => d(state));
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => ScreenSize;
            public override Size ScaledScreenSize => ScreenSize;
            public override double ScalingFactor => 1;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// This ticker never starts a timer, so animations driven by it do not advance as they
        /// would on a device.
        /// </summary>
        class NoTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        class Platform : IPlatformServices
        {
            public bool IsInvokeRequired => !OnLoop;
            /// <summary>
            /// Always Light, unlike a device, which reports the system's theme.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public Ticker CreateTicker() => new NoTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Both hash methods return the input unchanged, where the platform's services return a
            /// hash of it.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri)
            {
            }
            public void QuitApplication()
            {
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback) =>
                Task.Delay(interval).ContinueWith(_ => Post(() =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };

            /// <summary>
            /// Sizes are estimated from text length instead of being measured by native controls. A
            /// 30-character label is 240 wide; against a width constraint of 100 it wraps to
            /// ceil(2.4) = 3 lines and requests 100 by 60.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var size = view switch
                {
                    Label l => new Size((l.Text ?? l.FormattedText?.ToString() ?? "").Length * 8, 20),
                    Button b => new Size((b.Text ?? "").Length * 8 + 20, 40),
                    Entry or Picker => new Size(100, 40),
                    _ => new Size(40, 40)
                };
                var lines = view is Label && widthConstraint > 0 ? Math.Max(1, Math.Ceiling(size.Width / widthConstraint)) : 1;
                return new SizeRequest(lines > 1 ? new Size(widthConstraint, 20 * lines) : size);
            }
        }
    }
}
