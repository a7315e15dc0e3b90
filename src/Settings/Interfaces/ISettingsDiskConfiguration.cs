/*
 * Reads and writes the settings model, and can try reading one from a specific file name.
 */
namespace deploylib.Settings.Interfaces
{
    public interface ISettingsDiskConfiguration
    {
        SettingsModel Read();

        void Write(SettingsModel settings);

        SettingsModel TryReadSpecific(string filename);
    }
}
