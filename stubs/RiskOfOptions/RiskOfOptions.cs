// Stand-in for Risk of Options (RiskOfOptions): keeps the options a mod adds; no menu.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.Options;
namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<BaseOption> Options = new List<BaseOption>();
        public static void AddOption(BaseOption option) => Options.Add(option);
    }
}
namespace RiskOfOptions.OptionConfigs
{
    public class SliderConfig { public float min, max = 100f; }
}
namespace RiskOfOptions.Options
{
    public abstract class BaseOption { public ConfigEntryBase Entry; }
    public class CheckBoxOption : BaseOption { public CheckBoxOption(ConfigEntry<bool> entry) => Entry = entry; }
    public class SliderOption : BaseOption
    {
        public OptionConfigs.SliderConfig Config;
        public SliderOption(ConfigEntry<float> entry, OptionConfigs.SliderConfig config) { Entry = entry; Config = config; }
    }
}
