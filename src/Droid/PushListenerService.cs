using System;
using Android.Gms.Gcm;
using Android.OS;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio.Droid
{
	/// <summary>
	/// Receives the pushes Google Play services delivers: a message of a channel with notifications
	/// on is shown as a notification; a test push (from the push status page) is published as
	/// PushTestEvent on the main thread.
	/// </summary>
	public class PushListenerService : GcmListenerService
	{
		public override void OnMessageReceived(string from, Bundle data)
		{
			var message = RemoteMessage.Unpack(Convert.FromBase64String(data.GetString("message")));
			if (message is PushTestRemoteMessage)
			{
				Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await PubSub.PublishAsync(new PushTestEvent()));
			}
			else if (message is PushRemoteMessage push)
			{
				var text = string.IsNullOrEmpty(push.Prefix) ? push.Message : push.Prefix + " " + push.Message;
				var info = new PushInfoEx { MessageId = push.MessageId, TickerId = push.TickerId, FeedId = push.FeedId, TimeKey = push.TimeKey };
				NotificationHandler.Show(this, push.TickerName, text, info);
			}
		}
	}
}
