/*
 * Named setting storage: typed values pass through a converter or are set directly, each GetValue
 * takes a default, and SaveSettings is separate.
 */
namespace telvelio
{
    interface INativeSettings
    {
        void SetValue<T>(string name, T value, INativeSettingsConverter<T> converter);
        T GetValue<T>(string name, T defaultValue, INativeSettingsConverter<T> converter);

        void SetValue(string name, object value);
        T GetValue<T>(string name, T defaultValue);

        void SaveSettings();
    }
}
