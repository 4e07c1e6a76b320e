// Stand-in for MonoMod's generated hooks (On.RoR2.*): each event's subscribers run as a chain ending in the original.
using System;
namespace On.RoR2
{
    static class HookChain
    {
        // The last subscriber runs first, as MonoMod does.
        internal static O Build<H, O>(H ev, O orig, Func<H, O, O> wrap) where H : Delegate
        {
            if (ev != null) foreach (H h in ev.GetInvocationList()) orig = wrap(h, orig);
            return orig;
        }
    }
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage;
        /// <summary>
        /// Subscribers run only when Run_TakeDamage is called; MonoMod instead detours the game
        /// method itself, so every call to it passes through the hooks.
        /// </summary>
        internal static void Run_TakeDamage(global::RoR2.HealthComponent s, global::RoR2.DamageInfo d, orig_TakeDamage o) => HookChain.Build(TakeDamage, o, (h, n) => (a, b) => h(n, a, b))(s, d);
    }
    public static class Run
    {
        public delegate void orig_BeginGameOver(global::RoR2.Run self, global::RoR2.GameEndingDef gameEndingDef);
        public delegate void hook_BeginGameOver(orig_BeginGameOver orig, global::RoR2.Run self, global::RoR2.GameEndingDef gameEndingDef);
        public static event hook_BeginGameOver BeginGameOver;
        internal static void Run_BeginGameOver(global::RoR2.Run s, global::RoR2.GameEndingDef d, orig_BeginGameOver o) => HookChain.Build(BeginGameOver, o, (h, n) => (a, b) => h(n, a, b))(s, d);
    }
    public static class CharacterMaster
    {
        public delegate void orig_OnDestroy(global::RoR2.CharacterMaster self);
        public delegate void hook_OnDestroy(orig_OnDestroy orig, global::RoR2.CharacterMaster self);
        public static event hook_OnDestroy OnDestroy;
        internal static void Run_OnDestroy(global::RoR2.CharacterMaster s, orig_OnDestroy o) => HookChain.Build(OnDestroy, o, (h, n) => a => h(n, a))(s);
    }
    public static class PlayerCharacterMasterController
    {
        public delegate void orig_OnDisable(global::RoR2.PlayerCharacterMasterController self);
        public delegate void hook_OnDisable(orig_OnDisable orig, global::RoR2.PlayerCharacterMasterController self);
        public static event hook_OnDisable OnDisable;
        internal static void Run_OnDisable(global::RoR2.PlayerCharacterMasterController s, orig_OnDisable o) => HookChain.Build(OnDisable, o, (h, n) => a => h(n, a))(s);
        public delegate void orig_Update(global::RoR2.PlayerCharacterMasterController self);
        public delegate void hook_Update(orig_Update orig, global::RoR2.PlayerCharacterMasterController self);
        public static event hook_Update Update;
        internal static void Run_Update(global::RoR2.PlayerCharacterMasterController s, orig_Update o) => HookChain.Build(Update, o, (h, n) => a => h(n, a))(s);
        public delegate void orig_FixedUpdate(global::RoR2.PlayerCharacterMasterController self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.PlayerCharacterMasterController self);
        public static event hook_FixedUpdate FixedUpdate;
        internal static void Run_FixedUpdate(global::RoR2.PlayerCharacterMasterController s, orig_FixedUpdate o) => HookChain.Build(FixedUpdate, o, (h, n) => a => h(n, a))(s);
    }
}
