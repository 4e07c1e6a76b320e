/*
 * Registers each skill entity state type with the content module so the game can create those
 * states by type. Init has to run before any skill that names these states is activated.
 */
using EvriNia.Modules;
using EvriNia.Survivors.Rasputin.SkillStates;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinStates
    {
        public static void Init()
        {
            Content.AddEntityState(typeof(KarambitCombo));
            Content.AddEntityState(typeof(ThrowKunai));
            Content.AddEntityState(typeof(ShurikenFan));
            Content.AddEntityState(typeof(ThrowFlashbang));
            Content.AddEntityState(typeof(ThrowMolotov));
            Content.AddEntityState(typeof(FlipDash));
            Content.AddEntityState(typeof(ThrowSmoke));
            Content.AddEntityState(typeof(ButterflyExecution));
            Content.AddEntityState(typeof(RussianRoulette));
            Content.AddEntityState(typeof(ThrowC4));
        }
    }
}
