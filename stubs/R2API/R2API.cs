// Stand-in for the mod library R2API: prefab clones, modded damage types, the stat hook, language tokens.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;
namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var c = UnityEngine.Object.InstantiatePrefab(g);
            c.name = nameToSet;
            return c;
        }
    }
    public static class DamageAPI
    {
        public enum ModdedDamageType { }
        static int count;
        static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> types = new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();
        public static ModdedDamageType ReserveDamageType() => (ModdedDamageType)count++;
        public static void AddModdedDamageType(this OverlapAttack attack, ModdedDamageType t) => Add(attack, t);
        public static bool HasModdedDamageType(this DamageInfo info, ModdedDamageType t) => Has(info, t);
        internal static void Add(object carrier, ModdedDamageType t) => types.GetOrCreateValue(carrier).Add(t);
        internal static bool Has(object carrier, ModdedDamageType t) => types.TryGetValue(carrier, out var s) && s.Contains(t);
        // For the stand-in's attacks: copy the carrier's types onto the DamageInfo it makes.
        internal static void CopyModdedDamageTypes(object from, object to)
        {
            if (types.TryGetValue(from, out var s)) types.GetOrCreateValue(to).UnionWith(s);
        }
    }
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        // For CharacterBody.RecalculateStats: raises the event and gives back the summed args.
        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            var a = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, a);
            return a;
        }
        public class StatHookEventArgs
        {
            public float damageMultAdd, attackSpeedMultAdd, moveSpeedMultAdd, critAdd, bleedChanceAdd, armorAdd, healthMultAdd, baseRegenAdd, levelRegenAdd;
            public int jumpCountAdd;
            public SkillSlotModifiers allSkills = new SkillSlotModifiers(), secondarySkill = new SkillSlotModifiers(), utilitySkill = new SkillSlotModifiers();
            // Slot 0 primary .. 3 special; slots the mod never sets give blank modifiers.
            internal SkillSlotModifiers Slot(int i) => i == 1 ? secondarySkill : i == 2 ? utilitySkill : new SkillSlotModifiers();
            public class SkillSlotModifiers { public float cooldownMultiplier = 1f; public int bonusStockAdd; }
        }
    }
    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.Add(key, value);
    }
}
// R2API.Networking: only named by a using directive in src; a namespace exists outside its assembly only with a type in it.
namespace R2API.Networking.Interfaces { public interface INetMessage { } }
