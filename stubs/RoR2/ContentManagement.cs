// Stand-in for the game (RoR2): content packs, their providers, loading the game's content. Not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;
namespace RoR2.ContentManagement
{
    interface INamedAssets { void CopyInto(object dest); }
    public class NamedAssetCollection<T> : IEnumerable<T>, INamedAssets
    {
        internal readonly List<T> items = new List<T>();
        public void Add(T[] newAssets) => items.AddRange(newAssets);
        void INamedAssets.CopyInto(object dest) => ((NamedAssetCollection<T>)dest).items.AddRange(items);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(), projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (var f in typeof(ContentPack).GetFields()) if (f.GetValue(src) is INamedAssets a) a.CopyInto(f.GetValue(dest));
        }
    }
    /// <summary>
    /// Progress reports are discarded in this stub.
    /// </summary>
    public class ContentLoadArgs { public void ReportProgress(float progress) { } }
    public class LoadStaticContentAsyncArgs : ContentLoadArgs { }
    public class GetContentPackAsyncArgs : ContentLoadArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ContentLoadArgs { }
    public interface IContentPackProvider
    {
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);
        public static event CollectContentPackProvidersDelegate collectContentPackProviders;
        static bool loaded;

        // Stand-in only: the host's "load the game". Runs every provider to the end, then builds the catalogs.
        public static void LoadContent()
        {
            if (loaded) return;
            loaded = true;
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack> { GameContentTable.GamePack() };
            foreach (var p in providers) Run(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var p in providers) { var a = new GetContentPackAsyncArgs(); Run(p.GenerateContentPackAsync(a)); packs.Add(a.output); }
            foreach (var p in providers) Run(p.FinalizeAsync(new FinalizeAsyncArgs()));
            Catalogs.Build(packs);
            var self = typeof(ContentManager).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                if (asm == self || asm.GetReferencedAssemblies().Any(r => r.Name == self.GetName().Name)) RoR2.Console.RegisterCommands(asm);
        }
        /// <summary>
        /// Drives a provider's coroutine to its end synchronously, in one call, by running nested
        /// enumerators in place; any other yielded value, such as a wait, is skipped at once rather
        /// than waited for as the game's loader does over frames.
        /// </summary>
        static void Run(IEnumerator e)
        {
            while (e != null && e.MoveNext()) if (e.Current is IEnumerator inner) Run(inner);
        }
    }
}
