// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init installs the platform services on
// this device (main-thread queue, timers, named sizes, opened URIs, the isolated store and Application.Properties
// in the data folder) and the system resources, and registers the renderers and image source handlers the
// assemblies export (ExportImageSourceHandlerAttribute, of the same library).
using System;
using System.Collections.Generic;
using System.IO;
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

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }

		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Starts Forms on the calling (main) thread for the given activity.
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Context = activity;
			Looper.MainLooper.Prepare();
			var metrics = activity.Resources.DisplayMetrics;
			Device.Info = new AndroidDeviceInfo(metrics);
			Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density < 600 ? TargetIdiom.Phone : TargetIdiom.Tablet);
			Device.PlatformServices = new AndroidPlatformServices(activity);
			DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
			DependencyService.Register<IDeserializer, Deserializer>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportImageSourceHandlerAttribute) });
			IsInitialized = true;
		}
	}

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
	{
		public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}

	sealed class AndroidDeviceInfo : DeviceInfo
	{
		readonly Android.Util.DisplayMetrics metrics;

		public AndroidDeviceInfo(Android.Util.DisplayMetrics metrics)
		{
			this.metrics = metrics;
			CurrentOrientation = DeviceOrientation.Portrait;
		}

		public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
		public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
		public override double ScalingFactor => metrics.Density;
	}

	sealed class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();
		readonly Context context;

		public AndroidPlatformServices(Context context)
		{
			this.context = context;
		}

		public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

		/// <summary>
		/// Runs the callback on the main thread after each interval for as long as it returns true.
		/// </summary>
		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Looper.MainLooper.PostDelayed(() =>
			{
				if (callback())
					StartTimer(interval, callback);
			}, interval);
		}

		public Ticker CreateTicker() => new LooperTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			var text = new StringBuilder();
			foreach (byte b in hash)
				text.Append(b.ToString("x2"));
			return text.ToString();
		}

		/// <summary>
		/// Android's text sizes in sp; entries and editors default to 18.
		/// </summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
			}
			return typeof(InputView).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
		}

		public Color GetNamedColor(string name) => Color.Default;

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore(Path.Combine(Host.DataFolder, "isolated"));

		/// <summary>
		/// Opens the URI in the browser, as an ActionView intent.
		/// </summary>
		public void OpenUriAction(Uri uri)
		{
			context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
		}

		public void QuitApplication() => (context as Activity)?.Finish();

		/// <summary>
		/// Nothing is drawn, so a view without a renderer takes no room.
		/// </summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
	}

	/// <summary>
	/// The animation clock: about 60 frames a second on the main thread while animations run.
	/// </summary>
	sealed class LooperTicker : Ticker
	{
		static readonly TimeSpan frame = TimeSpan.FromMilliseconds(16);
		bool enabled;

		protected override void EnableTimer()
		{
			enabled = true;
			Looper.MainLooper.PostDelayed(Tick, frame);
		}

		protected override void DisableTimer()
		{
			enabled = false;
		}

		void Tick()
		{
			if (!enabled)
				return;
			SendSignals((int)frame.TotalMilliseconds);
			if (enabled)
				Looper.MainLooper.PostDelayed(Tick, frame);
		}
	}

	sealed class SystemResourcesProvider : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>
	/// Application.Properties, kept in PropertyStore.forms in the data folder with their types.
	/// </summary>
	sealed class Deserializer : IDeserializer
	{
		static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

		static string PathOfStore => Path.Combine(Host.DataFolder, "PropertyStore.forms");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			return Task.Run<IDictionary<string, object>>(() =>
			{
				if (!File.Exists(PathOfStore))
					return null;
				try
				{
					using (var stream = File.OpenRead(PathOfStore))
						return (Dictionary<string, object>)serializer.ReadObject(stream);
				}
				catch (SerializationException)
				{
					return null;
				}
			});
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			// Written before the call returns, so a quit right after a change keeps it.
			string temp = PathOfStore + ".tmp";
			using (var stream = File.Create(temp))
				serializer.WriteObject(stream, new Dictionary<string, object>(properties));
			File.Move(temp, PathOfStore, true);
			return Task.CompletedTask;
		}
	}

	sealed class IsolatedStore : IIsolatedStorageFile
	{
		readonly string root;

		public IsolatedStore(string root)
		{
			this.root = root;
			Directory.CreateDirectory(root);
		}

		string Full(string path) => Path.Combine(root, path);

		public Task CreateDirectoryAsync(string path)
		{
			Directory.CreateDirectory(Full(path));
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
	}
}
