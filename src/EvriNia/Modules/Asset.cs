/*
 * Loads the mod's content and gets it ready for the game. Asset bundles are loaded from beside the
 * dll and cached by name. Bundle prefabs become timed, self-removing effects that are registered
 * through Content, and bundle materials are switched to the game's standard shader. Small helpers
 * build rich-text and achievement tokens and pass language entries to R2API. The loaders log an
 * error when something is missing, and LoadEffect and LoadMaterial then return null.
 */
using RoR2;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EvriNia.Modules
{
    public static class Asset
    {
        //a bundle can only be loaded once, so each is kept by name
        private static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        /// <summary>
        /// The bundle file sits next to the mod's dll.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            // A failed load is cached as well, since the result is stored whether or not it
            // loaded, so later calls get the same missing bundle without retrying.
            if (loadedBundles.TryGetValue(bundleName, out AssetBundle assetBundle))
                return assetBundle;

            // The folder comes from the assembly's own location, so the bundle is looked up in the
            // plugin's folder, not the game's working directory.
            string path = Path.Combine(Path.GetDirectoryName(typeof(Asset).Assembly.Location), bundleName);
            assetBundle = AssetBundle.LoadFromFile(path);
            if (!assetBundle) Log.Error($"could not load asset bundle {bundleName}. It must be next to the mod's dll: {path}");
            loadedBundles[bundleName] = assetBundle;
            return assetBundle;
        }

        public static GameObject LoadCrosshair(string crosshairName)
        {
            // The name gets a suffix, so "Standard" loads "Prefabs/Crosshair/StandardCrosshair".
            GameObject crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
            if (!crosshair) Log.Error($"could not load crosshair {crosshairName}");
            return crosshair;
        }

        /// <summary>
        /// Makes the bundle's prefab an effect the game can spawn: it removes itself after 12 s.
        /// </summary>
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, bool parentToTransform = false)
        {
            GameObject newEffect = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!newEffect)
            {
                Log.Error($"could not load effect {resourceName}. Make sure it is in the asset bundle");
                return null;
            }

            // The timer is added to the prefab, so every spawned copy carries it.
            newEffect.AddComponent<DestroyOnTimer>().duration = 12;

            EffectComponent effect = newEffect.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.parentToReferencedTransform = parentToTransform;
            // Spawned copies always sit at the referenced transform; they follow it only when
            // parentToTransform is set.
            effect.positionAtReferencedTransform = true;

            // Registration comes after the components are added, so the registered prefab already
            // has them.
            Content.CreateAndAddEffectDef(newEffect);
            return newEffect;
        }
    }

    public static class Materials
    {
        /// <summary>
        /// Kept across calls, so the shader is only looked up on the first material that needs it.
        /// </summary>
        private static Shader standardShader;

        /// <summary>
        /// The bundle's materials are switched to the game's standard shader, so they render like the game's own.
        /// </summary>
        public static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.Error($"could not load material {materialName}. Make sure it is in the asset bundle");
                return null;
            }
            if (!standardShader) standardShader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();
            // If the lookup fails, the material keeps its bundle shader and the field stays null,
            // so the next call tries again.
            if (standardShader) material.shader = standardShader;
            return material;
        }
    }

    public static class Tokens
    {
        /// <summary>
        /// For example, ("Stunning", "Stuns") gives
        /// "&lt;style=cKeywordName&gt;Stunning&lt;/style&gt;&lt;style=cSub&gt;Stuns&lt;/style&gt;".
        /// </summary>
        public static string KeywordText(string keyword, string sub) => $"<style=cKeywordName>{keyword}</style><style=cSub>{sub}</style>";

        //the game builds an achievement's tokens from its identifier
        public static string GetAchievementNameToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_NAME";
        /// <summary>
        /// For example, "rasputinMastery" gives "ACHIEVEMENT_RASPUTINMASTERY_DESCRIPTION".
        /// </summary>
        public static string GetAchievementDescriptionToken(string identifier) => $"ACHIEVEMENT_{identifier.ToUpperInvariant()}_DESCRIPTION";
    }

    public static class Language
    {
        public static void Add(string token, string text) => R2API.LanguageAPI.Add(token, text);
    }
}
