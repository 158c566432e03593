/*
 * Base for groups of settings stored as strings in the "tfprefs" preferences, each key prefixed
 * with the group's name. SetValue only records a pending change in memory. GetValue returns that
 * pending value first, or else converts the stored string with the invariant culture. SaveSettings
 * lets the subclass push its fields through StoreSettings, then writes all pending changes and
 * clears them. The static Context must be set before any subclass is constructed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;

namespace telvelio
{
    /// <summary>
    /// Settings kept in the app's SharedPreferences, each key prefixed. The subclass reads its
    /// fields in RestoreSettings when constructed and writes them in StoreSettings on SaveSettings.
    /// </summary>
    abstract class NativeSettings : INativeSettings
    {
        const string PreferencesName = "tfprefs";

        public static Context Context { get; set; }

        string prefix;
        Dictionary<string, object> changes = new Dictionary<string, object>();

        protected NativeSettings(string prefix)
        {
            this.prefix = prefix;
            // This runs before the subclass constructor body, so RestoreSettings sees only the
            // subclass's field initializers, not values its constructor assigns.
            RestoreSettings();
        }

        protected abstract void RestoreSettings();
        protected abstract void StoreSettings();

        public void SetValue<T>(string name, T value, INativeSettingsConverter<T> converter)
        {
            converter.ConvertToSetting(this, name, value);
        }

        public T GetValue<T>(string name, T defaultValue, INativeSettingsConverter<T> converter)
        {
            return converter.ConvertFromSetting(this, name, defaultValue);
        }

        public void SetValue(string name, object value)
        {
            // A later call with the same name replaces the pending value; nothing reaches storage
            // until SaveSettings.
            changes[name] = value;
        }

        /// <summary>
        /// A value set but not yet saved wins over the stored one.
        /// </summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            object changed;
            if (changes.TryGetValue(name, out changed))
            {
                // The pending object is unboxed as is, so asking for a type other than the one set
                // (an int read as long, say) throws InvalidCastException.
                return (T)changed;
            }
            string text;
            using (ISharedPreferences prefs = Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private))
            {
                text = prefs.GetString(prefix + name, null);
            }
            if (text == null)
            {
                return defaultValue;
            }
            // A stored "42" read with T as int gives 42; a string ChangeType cannot turn into T
            // throws.
            return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        public void SaveSettings()
        {
            StoreSettings();
            using (ISharedPreferences prefs = Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private))
            {
                ISharedPreferencesEditor editor = prefs.Edit();
                foreach (var change in changes)
                {
                    // Values are written with the invariant culture so GetValue reads them back
                    // the same way in any locale, for example 1.5 as "1.5".
                    editor.PutString(prefix + change.Key, Convert.ToString(change.Value, CultureInfo.InvariantCulture));
                }
                editor.Commit();
            }
            changes.Clear();
        }
    }
}
