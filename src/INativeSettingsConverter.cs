/*
 * Writes and reads a typed value under a name, through the INativeSettings passed in.
 */
namespace telvelio
{
    interface INativeSettingsConverter<T>
    {
        void ConvertToSetting(INativeSettings settings, string name, T value);
        T ConvertFromSetting(INativeSettings settings, string name, T defaultValue);
    }
}
