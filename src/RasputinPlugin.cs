using BepInEx;
using EvriNia.Modules;
using EvriNia.Survivors.Rasputin;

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

        public static RasputinPlugin instance;

        private void Awake()
        {
            instance = this;

            Log.Init(Logger);
            Modules.Config.MyConfig = Config;

            new RasputinSurvivor().Initialize();

            // hands everything collected above to the game when it loads its content
            new ContentPacks().Initialize();
        }
    }
}
