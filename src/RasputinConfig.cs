/*
 * Binds three settings in the "Rasputin" config section through Config.BindAndOptions and keeps
 * each ConfigEntry in a static field, which stays null until Init runs.
 */
using BepInEx.Configuration;
using EvriNia.Modules;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinConfig
    {
        public static ConfigEntry<bool> someConfigBool;
        public static ConfigEntry<float> someConfigFloat;
        public static ConfigEntry<float> someConfigFloatWithCustomRange;

        public static void Init()
        {
            var section = "Rasputin";
            someConfigBool = Config.BindAndOptions<bool>(section, "someConfigBool", true, "this creates a bool config, and a checkbox option in risk of options");
            // The stored key is the string "someConfigfloat", not the field name.
            someConfigFloat = Config.BindAndOptions<float>(section, "someConfigfloat", 5f);
            // 0 and 50 set this slider's range.
            someConfigFloatWithCustomRange = Config.BindAndOptions<float>(section, "someConfigfloat2", 5f, 0, 50, "if a custom range is not passed in, a float will default to a slider with range 0-20. risk of options only has sliders");
        }
    }
}
