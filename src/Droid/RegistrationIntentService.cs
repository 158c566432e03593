using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using telvelio.system;

namespace telvelio.Droid
{
	/// <summary>
	/// Gets this install's push token from Google Play services and hands it to the app, which
	/// registers it with the device; null when no token can be had.
	/// </summary>
	public class RegistrationIntentService : IntentService
	{
		internal const string SenderId = "telvelio";

		protected override void OnHandleIntent(Intent intent)
		{
			string token = null;
			try
			{
				token = InstanceID.GetInstance(this).GetToken(SenderId, GoogleCloudMessaging.InstanceIdScope, null);
			}
			catch (Exception e)
			{
				EH.Handle(e, typeof(RegistrationIntentService));
			}
			App.Instance.RemoteNotifiactionTokenResult(token);
		}
	}

	/// <summary>
	/// Drops the push token and registers a new one (the push status page's ForceRenew).
	/// </summary>
	public class RevokeIntentService : RegistrationIntentService
	{
		protected override void OnHandleIntent(Intent intent)
		{
			try
			{
				InstanceID.GetInstance(this).DeleteToken(SenderId, GoogleCloudMessaging.InstanceIdScope);
			}
			catch (Exception e)
			{
				EH.Handle(e, typeof(RevokeIntentService));
			}
			base.OnHandleIntent(intent);
		}
	}
}
