/*
 * Sets up the Rasputin mod when the loader creates it. Awake starts logging and hands the config
 * file to Modules.Config, then builds the survivor, and registers the content packs last. A static
 * console command reaches the dev helpers by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using EvriNia.Modules;
using EvriNia.Survivors.Rasputin;
using EvriNia.Survivors.Rasputin.Components;
using RoR2;

namespace EvriNia
{
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.rune580.riskofoptions")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class RasputinPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.EvriNia.Rasputin";
        public const string MODNAME = "Rasputin";
        public const string MODVERSION = "1.0.0";

        private void Awake()
        {
            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new RasputinSurvivor().Initialize();

            // hands everything collected above to the game when it loads its content
            new ContentPacks().Initialize();
        }

        // `rasputin <Name> [arg]`: calls RasputinDev's method of that name (or RasputinSkins.DevClearCase) and prints what it returns.
        [ConCommand(commandName = "rasputin", flags = ConVarFlags.None, helpText = "rasputin <Name> [arg]: runs a Rasputin dev command")]
        private static void CCRasputin(ConCommandArgs args)
        {
            string name = args.Count > 0 ? args[0] : "";
            MethodInfo method = typeof(RasputinDev).GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)
                ?? (name.Equals("DevClearCase", StringComparison.OrdinalIgnoreCase) ? typeof(RasputinSkins).GetMethod("DevClearCase") : null);
            // Everything after the name is rejoined with single spaces, so `rasputin Foo a b`
            // passes "a b"; with no further words arg is null.
            string arg = args.Count > 1 ? string.Join(" ", args.userArgs.Skip(1)) : null;
            // A method with no parameters gets null as its argument array. Any other gets exactly
            // one argument, the joined string, so it must take a single string parameter or Invoke
            // throws. Whatever it returns is logged.
            UnityEngine.Debug.Log(method == null ? $"unknown rasputin command: {name}"
                : method.Invoke(null, method.GetParameters().Length == 0 ? null : new object[] { arg }));
        }
    }
}
