using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;

namespace EvriNia.Modules
{
    public static class Config
    {
        public static ConfigFile MyConfig;

        /// <summary>
        /// Binds on the plugin's config file and adds a Risk of Options control: a checkbox for a bool, a 0-20 slider for a float.
        /// </summary>
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description = "") =>
            BindAndOptions(section, name, defaultValue, 0, 20, description);

        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, float min, float max, string description = "")
        {
            if (string.IsNullOrEmpty(description)) description = name;

            ConfigEntry<T> configEntry = MyConfig.Bind(section, name, defaultValue, description);

            if (configEntry is ConfigEntry<float> floatEntry)
                ModSettingsManager.AddOption(new SliderOption(floatEntry, new SliderConfig { min = min, max = max }));
            if (configEntry is ConfigEntry<bool> boolEntry)
                ModSettingsManager.AddOption(new CheckBoxOption(boolEntry));

            return configEntry;
        }
    }
}
