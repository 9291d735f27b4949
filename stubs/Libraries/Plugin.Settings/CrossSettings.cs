// Stands in for the Plugin.Settings package, which no registry serves: written from its callers in this repository.
// The platform half (Plugin.Settings.SettingsImplementation) keeps the values in the device's preferences.
using System;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        static readonly Lazy<ISettings> Implementation =
            new Lazy<ISettings>(() => PlatformImplementation.Get<ISettings>("Plugin.Settings.SettingsImplementation"));

        public static ISettings Current => Implementation.Value;
    }
}
