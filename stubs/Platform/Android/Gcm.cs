// Stands in for Google Cloud Messaging's instance id (Android.Gms.Gcm and Android.Gms.Gcm.Iid of
// Xamarin.GooglePlayServices.Gcm): this install's push token, kept in the data folder until it is deleted; once
// one is given out, pushes are delivered (GcmListenerService.cs).
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Gcm
{
	public static class GoogleCloudMessaging
	{
		public const string InstanceIdScope = "GCM";
	}
}

namespace Android.Gms.Gcm.Iid
{
	public sealed class InstanceID : Java.Lang.Object
	{
		static readonly InstanceID instance = new InstanceID();

		public static InstanceID GetInstance(Context context) => instance;

		static string TokenFile => Path.Combine(Host.DataFolder, "push_token");

		/// <summary>
		/// The install's token; a new one is made when there is none.
		/// </summary>
		public string GetToken(string authorizedEntity, string scope, Bundle extras)
		{
			GcmDelivery.Start(authorizedEntity);
			lock (instance)
			{
				if (!File.Exists(TokenFile))
					File.WriteAllText(TokenFile, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(TokenFile);
			}
		}

		/// <summary>
		/// The token given out, or null.
		/// </summary>
		internal static string CurrentToken
		{
			get
			{
				lock (instance)
					return File.Exists(TokenFile) ? File.ReadAllText(TokenFile) : null;
			}
		}

		public void DeleteToken(string authorizedEntity, string scope)
		{
			lock (instance)
				File.Delete(TokenFile);
		}
	}
}
