// Stand-in for the phone platform (the Xamarin.Forms host on Android or iOS), which can't be
// built here. It renders nothing: it gives Xamarin.Forms a main thread, timers and a properties
// file, and starts Dormeto.App as the host does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Dormeto.Platform
{
    public class Host : IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread mainThread = new Thread(() =>
        {
            foreach (var action in queue.GetConsumingEnumerable())
                action();
        }) { IsBackground = true };

        /// <summary>
        /// The file that keeps Application.Properties, set by DORMETO_PROPERTIES.
        /// </summary>
        static string PropertiesFile =>
            Environment.GetEnvironmentVariable("DORMETO_PROPERTIES") ?? "properties.json";

        static Host()
        {
            Device.PlatformServices = new Host();
            DependencyService.Register<ISystemResourcesProvider, Host>();
            DependencyService.Register<IDeserializer, Host>();
            mainThread.Start();
        }

        static void Main()
        {
            var app = Start();
            Console.WriteLine(Invoke(() => ((NavigationPage)((MasterDetailPage)app.MainPage).Detail).CurrentPage.Title));
            while (Console.ReadLine() != null)
            {
            }
        }

        /// <summary>
        /// Creates the app on the main thread.
        /// </summary>
        public static App Start() => Invoke(() => new App());

        /// <summary>
        /// Runs func on the main thread and waits for its result.
        /// </summary>
        public static T Invoke<T>(Func<T> func)
        {
            var task = new Task<T>(func);
            queue.Add(task.RunSynchronously);
            return task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Writes the URI to standard output instead of opening it, as the Android platform would;
        /// the tests read this output.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"Open {uri}");

        /// <summary>
        /// Gives sizes only for Default and Medium and throws for every other NamedSize, whereas
        /// the Android platform gives a size for each of them.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch
            {
                NamedSize.Default => 14,
                NamedSize.Medium => 18,
                _ => throw new NotSupportedException(size.ToString())
            };

        /// <summary>
        /// Returns an empty dictionary, whereas Android supplies the device styles such as the
        /// title and body text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(File.Exists(PropertiesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile))
                : new Dictionary<string, object>());

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }

        // Xamarin.Forms takes Android's defaults, as on the phones the app is made for.
        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Color GetNamedColor(string name) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }
}
