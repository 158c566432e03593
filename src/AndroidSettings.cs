/*
 * Reads and writes the notification display options (sound, vibration, LED use and color, grouping
 * and sound URI) in the "tfprefs" preferences under keys starting with "NT". NativeSettings opens
 * the same "tfprefs" store, so both share one file. Load only overwrites fields whose keys are
 * stored, so the field initializers act as the first-run defaults.
 */
using Android.Content;
using Xamarin.Forms;

namespace telvelio
{
    /// <summary>
    /// How notifications are shown: sound, vibration, LED and grouping, kept in SharedPreferences.
    /// </summary>
    class AndroidSettings
    {
        const string PreferencesName = "tfprefs";

        public bool PlaySound = true;
        public bool Vibrate = true;
        public bool UseLed = true;
        public bool GroupNotifications = true;
        public Color LedColor = Theme.BaseColor;

        /// <summary>
        /// The chosen notification sound; null for the system default.
        /// </summary>
        public string SoundUri;

        /// <summary>
        /// Missing values keep the current ones.
        /// </summary>
        public void Load(Context context)
        {
            using (ISharedPreferences prefs = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private))
            {
                PlaySound = prefs.GetBoolean("NTPlaySound", PlaySound);
                Vibrate = prefs.GetBoolean("NTVibrate", Vibrate);
                UseLed = prefs.GetBoolean("NTUseLed", UseLed);
                GroupNotifications = prefs.GetBoolean("NTGroup", GroupNotifications);
                // The color round-trips as a hex string: Save writes ToHex and Load parses it back
                // with FromHex, with the current color's hex as the fallback.
                LedColor = Color.FromHex(prefs.GetString("NTLedColor", LedColor.ToHex()));
                SoundUri = prefs.GetString("NTSoundUri", SoundUri);
            }
        }

        public void Save(Context context)
        {
            using (ISharedPreferences prefs = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private))
            {
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("NTPlaySound", PlaySound);
                editor.PutBoolean("NTVibrate", Vibrate);
                editor.PutBoolean("NTUseLed", UseLed);
                editor.PutBoolean("NTGroup", GroupNotifications);
                editor.PutString("NTLedColor", LedColor.ToHex());
                // On Android a null value given to PutString removes the key, so saving the system
                // default sound erases the entry and a later Load keeps the current SoundUri.
                editor.PutString("NTSoundUri", SoundUri);
                // Commit writes at once and returns a success flag, which is ignored here.
                editor.Commit();
            }
        }
    }
}
