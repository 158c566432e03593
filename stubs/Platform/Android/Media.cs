// Stands in for Android.Media.RingtoneManager of Mono.Android: the ringtone picker's names.
using System;

namespace Android.Media
{
	/// <summary>
	/// Android also defines All, the three types combined; this stub leaves it out.
	/// </summary>
	[Flags]
	public enum RingtoneType
	{
		Ringtone = 1,
		Notification = 2,
		Alarm = 4,
	}

	public static class RingtoneManager
	{
		public const string ActionRingtonePicker = "android.intent.action.RINGTONE_PICKER";
		public const string ExtraRingtoneType = "android.intent.extra.ringtone.TYPE";
		public const string ExtraRingtoneShowSilent = "android.intent.extra.ringtone.SHOW_SILENT";
		public const string ExtraRingtoneShowDefault = "android.intent.extra.ringtone.SHOW_DEFAULT";
		public const string ExtraRingtoneDefaultUri = "android.intent.extra.ringtone.DEFAULT_URI";
		public const string ExtraRingtoneExistingUri = "android.intent.extra.ringtone.EXISTING_URI";
		public const string ExtraRingtonePickedUri = "android.intent.extra.ringtone.PICKED_URI";
	}
}
