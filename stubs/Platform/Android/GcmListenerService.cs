// Stands in for Google Cloud Messaging's delivery (Google Play services' push receiver and GcmListenerService of
// Xamarin.GooglePlayServices.Gcm): once the app has a token, the pushes the backend queued for it are fetched
// from TELVELIO_API (GET push/fetch?id=TOKEN) on the main thread's timer and handed one by one, on a worker
// thread, to the app's GcmListenerService, the pushed bytes in Base64 under "message".
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Gcm.Iid;
using Android.OS;

namespace Android.Gms.Gcm
{
	/// <summary>
	/// The app's receiver of pushed messages.
	/// </summary>
	public abstract class GcmListenerService : Service
	{
		public virtual void OnMessageReceived(string from, Bundle data)
		{
		}
	}

	static class GcmDelivery
	{
		static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);
		static readonly HttpClient http = new HttpClient();
		static string sender;
		static Type listener;
		static Looper looper;

		/// <summary>
		/// Starts fetching, once per main thread, for the sender the app's token was made for.
		/// </summary>
		internal static void Start(string authorizedEntity)
		{
			lock (http)
			{
				if (looper == Looper.MainLooper)
					return;
				looper = Looper.MainLooper;
				sender = authorizedEntity;
			}
			Looper.MainLooper.PostDelayed(Fetch, Interval);
		}

		static string Api
		{
			get
			{
				string api = global::System.Environment.GetEnvironmentVariable("TELVELIO_API");
				return String.IsNullOrEmpty(api) ? "http://127.0.0.1:5080/" : api;
			}
		}

		/// <summary>
		/// The app's GcmListenerService, as its manifest would name it.
		/// </summary>
		static Type Listener => listener ?? (listener = AppDomain.CurrentDomain.GetAssemblies()
			.Where(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(GcmListenerService).Assembly.GetName().Name))
			.SelectMany(a => a.GetTypes()).First(t => t.IsSubclassOf(typeof(GcmListenerService)) && !t.IsAbstract));

		static async void Fetch()
		{
			try
			{
				string token;
				while ((token = InstanceID.CurrentToken) != null)
				{
					var response = await http.GetAsync(Api + "push/fetch?id=" + Uri.EscapeDataString(token));
					if (response.StatusCode != HttpStatusCode.OK)
						break;
					var data = new Bundle();
					data.PutString("message", Convert.ToBase64String(await response.Content.ReadAsByteArrayAsync()));
					var service = (GcmListenerService)Activator.CreateInstance(Listener);
					service.Attach(new Context());
					service.OnCreate();
					await Task.Run(() => service.OnMessageReceived(sender, data));
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
			{
			}
			Looper.MainLooper.PostDelayed(Fetch, Interval);
		}
	}
}
