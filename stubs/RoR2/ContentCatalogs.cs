// Stand-in for the game (RoR2): the content catalogs, filled once by ContentManager.LoadContent. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using UnityEngine;
namespace RoR2
{
    internal static class Catalogs
    {
        internal static T At<T>(List<T> l, int i) => i >= 0 && i < l.Count ? l[i] : default;
        static List<T> All<T>(List<ContentPack> packs, Func<ContentPack, NamedAssetCollection<T>> f) => packs.SelectMany(f).Distinct().ToList();
        internal static void Build(List<ContentPack> packs)
        {
            BodyCatalog.bodies = All(packs, p => p.bodyPrefabs);
            MasterCatalog.masters = All(packs, p => p.masterPrefabs);
            ProjectileCatalog.projectiles = All(packs, p => p.projectilePrefabs);
            SurvivorCatalog.survivors = All(packs, p => p.survivorDefs);
            BuffCatalog.buffs = All(packs, p => p.buffDefs);
            EffectCatalog.effects = All(packs, p => p.effectDefs);
            NetworkSoundEventCatalog.sounds = All(packs, p => p.networkSoundEventDefs);
            UnlockableCatalog.unlockables = All(packs, p => p.unlockableDefs);
            for (int i = 0; i < BodyCatalog.bodies.Count; i++) { var b = BodyCatalog.bodies[i].GetComponent<CharacterBody>(); if (b) b.bodyIndex = (BodyIndex)i; }
            for (int i = 0; i < BuffCatalog.buffs.Count; i++) BuffCatalog.buffs[i].buffIndex = (BuffIndex)i;
            for (int i = 0; i < NetworkSoundEventCatalog.sounds.Count; i++) NetworkSoundEventCatalog.sounds[i].index = (NetworkSoundEventIndex)i;
        }
    }
    public enum BodyIndex { None = -1 }
    public static class BodyCatalog
    {
        internal static List<GameObject> bodies = new List<GameObject>();
        public static GameObject FindBodyPrefab(string bodyName) => bodies.Find(b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodies.FindIndex(b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject body) { var b = body ? body.GetComponent<CharacterBody>() : null; return b ? b.bodyIndex : BodyIndex.None; }
    }
    public static class MasterCatalog
    {
        internal static List<GameObject> masters = new List<GameObject>();
        public static GameObject FindMasterPrefab(string name) => masters.Find(m => m.name == name);
    }
    public static class SurvivorCatalog
    {
        internal static List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) { var i = BodyCatalog.FindBodyIndex(body); return i == BodyIndex.None ? null : survivors.Find(s => BodyCatalog.FindBodyIndex(s.bodyPrefab) == i); }
    }
    public static class BuffCatalog
    {
        internal static List<BuffDef> buffs = new List<BuffDef>();
        public static BuffDef GetBuffDef(BuffIndex index) => Catalogs.At(buffs, (int)index);
        public static BuffIndex FindBuffIndex(string name) => (BuffIndex)buffs.FindIndex(b => b.name == name);
    }
    public static class EffectCatalog
    {
        internal static List<EffectDef> effects = new List<EffectDef>();
        public static EffectIndex FindEffectIndexFromPrefab(GameObject prefab) => prefab ? (EffectIndex)effects.FindIndex(e => e.prefab == prefab) : EffectIndex.Invalid;
    }
    public static class ProjectileCatalog
    {
        internal static List<GameObject> projectiles = new List<GameObject>();
        public static int GetProjectileIndex(GameObject prefab) => prefab ? projectiles.IndexOf(prefab) : -1;
    }
    public static class UnlockableCatalog
    {
        internal static List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public static UnlockableDef GetUnlockableDef(string name) => unlockables.Find(u => u.cachedName == name);
    }
}
namespace RoR2.Audio
{
    public static class NetworkSoundEventCatalog
    {
        internal static List<NetworkSoundEventDef> sounds = new List<NetworkSoundEventDef>();
        internal static NetworkSoundEventDef Get(NetworkSoundEventIndex i) => Catalogs.At(sounds, (int)i);
    }
}
