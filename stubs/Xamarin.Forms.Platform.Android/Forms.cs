// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init with platform services on the stand-in device, and FormsApplicationActivity.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AUri = Android.Net.Uri;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            var config = activity.Resources.Configuration;
            Device.SetIdiom(Math.Min(config.ScreenWidthDp, config.ScreenHeightDp) >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            // Only ExportRenderer attributes are registered in this stub, whereas the Android Init
            // of Xamarin.Forms also registers cell, image source handler and font exports.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>
        /// CurrentOrientation is never updated in this stub, unlike the Android device info of
        /// Xamarin.Forms, which updates it when the configuration changes.
        /// </summary>
        sealed class AndroidDeviceInfo : DeviceInfo
        {
            static global::Android.Util.DisplayMetrics Metrics => global::Android.App.Application.Context.Resources.DisplayMetrics;
            public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);
            public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);
            public override double ScalingFactor => Metrics.Density;
        }

        sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// This stub gives an empty dictionary, so system styles such as the body or title
            /// style are missing, unlike Xamarin.Forms, which builds them from Android text
            /// appearances.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties, kept in the app's personal folder as the device keeps them in its private storage.</summary>
        sealed class Deserializer : IDeserializer
        {
            static string PathOf => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PropertyStore.forms");
            static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(PathOf)) return Task.FromResult<IDictionary<string, object>>(null);
                using (var stream = File.OpenRead(PathOf))
                    return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using (var stream = File.Create(PathOf))
                    Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            static readonly Handler MainThread = new Handler(Looper.MainLooper);

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// This stub always gives Light, unlike Xamarin.Forms, which reads the night mode from
            /// the device configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
            public Ticker CreateTicker() => new AndroidTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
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
                    case NamedSize.Body: return 16;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    default: return 14;
                }
            }

            /// <summary>
            /// Every name gives Color.Default in this stub, unlike Xamarin.Forms on Android, which
            /// maps the named platform colors to Android color resources.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                // The status code is not checked here, so an error response's body comes back as
                // the stream, whereas Xamarin.Forms on Android logs a failed status and returns
                // null.
                var response = await new HttpClient().GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new PersonalStore();

            // Opening a URI starts an ACTION_VIEW intent; the stand-in device shows it.
            public void OpenUriAction(Uri uri) =>
                global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, AUri.Parse(uri.OriginalString)).AddFlags(ActivityFlags.NewTask));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void Tick() { if (callback()) MainThread.PostDelayed(Tick, (long)interval.TotalMilliseconds); }
                MainThread.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }

            public void QuitApplication() => (Context as Activity)?.Finish();

            // Nothing is drawn, but a native view measures: text by its length and font size, any other view 48 x 48 dp.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // No native view is measured here, unlike Xamarin.Forms, which asks the renderer's
                // view: the text "Hello" at the default size 14 gives 5 × 14 / 2 = 35 wide and 14
                // × 1.2 = 16.8 high, each then capped by its constraint.
                var label = view as Label;
                var fontSize = label != null && label.FontSize > 0 ? label.FontSize : 14;
                var size = label == null ? new Size(48, 48) : new Size((label.Text ?? "").Length * fontSize / 2, fontSize * 1.2);
                return new SizeRequest(new Size(Math.Min(size.Width, widthConstraint), Math.Min(size.Height, heightConstraint)));
            }
        }

        /// <summary>Animation frames every 16 ms on the main queue while an animation runs.</summary>
        sealed class AndroidTicker : Ticker
        {
            static readonly Handler MainThread = new Handler(Looper.MainLooper);
            bool _enabled;

            protected override void EnableTimer()
            {
                if (_enabled) return;
                _enabled = true;
                Frame();
            }

            protected override void DisableTimer() => _enabled = false;

            void Frame() => MainThread.PostDelayed(() => { if (!_enabled) return; SendSignals(-1); Frame(); }, 16);
        }

        sealed class PersonalStore : IIsolatedStorageFile
        {
            static string PathOf(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(PathOf(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(PathOf(path), mode, access, share));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Hosts the Forms application: Start/Sleep/Resume follow the activity as in Xamarin.Forms, the current page appears on resume,
    /// and DisplayAlert/DisplayActionSheet are shown as a line and answered (accept / first button unless AnswerAlert/AnswerActionSheet say otherwise).
    /// </summary>
    public class FormsApplicationActivity : Activity
    {
        Application _application;
        bool _stopped;

        /// <summary>Answer to DisplayAlert; null answers with the accept button.</summary>
        public static Func<AlertArguments, bool> AnswerAlert { get; set; }
        /// <summary>Answer to DisplayActionSheet; null answers with its first button.</summary>
        public static Func<ActionSheetArguments, string> AnswerActionSheet { get; set; }

        Page CurrentPage => _application?.NavigationProxy.ModalStack.LastOrDefault() ?? _application?.MainPage;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                DeviceState.Show("[alert] " + args.Title + ": " + args.Message + " [" + string.Join("/", new[] { args.Accept, args.Cancel }.Where(b => b != null)) + "]");
                var answer = AnswerAlert?.Invoke(args) ?? args.Accept != null;
                new Handler(Looper.MainLooper).Post(() => args.SetResult(answer));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                DeviceState.Show("[action sheet] " + args.Title + " [" + string.Join("/", args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null)) + "]");
                var answer = AnswerActionSheet?.Invoke(args) ?? args.Buttons.FirstOrDefault() ?? args.Cancel;
                new Handler(Looper.MainLooper).Post(() => args.SetResult(answer));
            });
            application.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && Resumed) application.MainPage?.SendDisappearing(); };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && Resumed) Appear(CurrentPage); };
            application.ModalPushing += (s, e) => { if (Resumed) CurrentPage?.SendDisappearing(); };
            application.ModalPushed += (s, e) => { if (Resumed) Appear(e.Modal); };
            application.ModalPopped += (s, e) => { if (Resumed) { e.Modal.SendDisappearing(); Appear(CurrentPage); } };
        }

        bool Resumed { get; set; }

        // The platform gives the page's elements their renderers, gives the page the whole screen and tells it that it appears.
        void Appear(Page page)
        {
            if (page == null) return;
            if (!page.IsPlatformEnabled)
            {
                page.DescendantAdded += (s, e) => EnablePlatform(e.Element);
                page.DescendantRemoved += (s, e) => { var view = (e.Element is VisualElement visual ? Platform.GetRenderer(visual) : null)?.View; view?.Parent?.RemoveView(view); };
            }
            EnablePlatform(page);
            Fill(page);
            page.SendAppearing();
        }

        static void Fill(Page page)
        {
            var screen = Device.Info.ScaledScreenSize;
            page?.Layout(new Rectangle(0, 0, screen.Width, screen.Height));
        }

        // A rotation resizes the page, as the platform does on the configuration change.
        public override global::Android.Content.PM.ScreenOrientation RequestedOrientation
        {
            get => base.RequestedOrientation;
            set { base.RequestedOrientation = value; if (Resumed) Fill(CurrentPage); }
        }

        // Each element gets its renderer once; its view joins the parent's again when the element comes back.
        void EnablePlatform(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var renderer = Platform.GetRenderer(visual) ?? Platform.CreateRendererWithContext(visual, this);
                if (renderer != null) Platform.Attach(renderer);
            }
            foreach (var child in ((IElementController)element).LogicalChildren) EnablePlatform(child);
        }

        // Back goes to the page on top (a modal page pops itself unless it handles it); the activity closes only when no page takes it.
        public override void OnBackPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() != true) base.OnBackPressed();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_stopped) _application?.SendResume();
            else _application?.SendStart();
            _stopped = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Resumed = true;
            Appear(CurrentPage);
        }

        protected override void OnPause()
        {
            Resumed = false;
            CurrentPage?.SendDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _stopped = true;
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            base.OnDestroy();
        }
    }
}

// Namespace that the Android part imports without using a type from it.
namespace Xamarin.PlatformConfiguration.AndroidSpecific { internal static class NamespacePlaceholder { } }
