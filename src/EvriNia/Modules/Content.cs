/*
 * Gathers all of the mod's content in one static ContentPack. The Add helpers append single
 * objects to its collections, and the CreateAndAdd helpers build a def, register it and return it
 * for further setup. ContentPacks registers itself as a content pack provider. When the game loads
 * content, the provider stamps the identifier on the pack and then copies the whole pack into the
 * game's output, so everything must be added before that copy runs.
 */
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections;
using UnityEngine;

namespace EvriNia.Modules
{
    /// <summary>
    /// Collects everything the mod adds into one content pack; ContentPacks hands it to the game when it loads content.
    /// </summary>
    public static class Content
    {
        internal static ContentPack contentPack = new ContentPack();

        /// <summary>
        /// Each helper wraps its object in a one-element array because the pack's collections take
        /// arrays.
        /// </summary>
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab) => contentPack.bodyPrefabs.Add(new[] { bodyPrefab });
        public static void AddMasterPrefab(GameObject masterPrefab) => contentPack.masterPrefabs.Add(new[] { masterPrefab });
        public static void AddProjectilePrefab(GameObject projectilePrefab) => contentPack.projectilePrefabs.Add(new[] { projectilePrefab });
        public static void AddSkillDef(SkillDef skillDef) => contentPack.skillDefs.Add(new[] { skillDef });
        public static void AddSkillFamily(SkillFamily skillFamily) => contentPack.skillFamilies.Add(new[] { skillFamily });
        public static void AddEntityState(Type entityState) => contentPack.entityStateTypes.Add(new[] { entityState });

        public static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            // Every "Body" in the prefab name is removed, so a body named "ExampleBody" gets the
            // cached name "Example".
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            // With prefix "EXAMPLE_", the tokens become "EXAMPLE_NAME", "EXAMPLE_DESCRIPTION",
            // "EXAMPLE_OUTRO_FLAVOR" and "EXAMPLE_OUTRO_FAILURE".
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            contentPack.survivorDefs.Add(new[] { survivorDef });
        }

        public static UnlockableDef CreateAndAddUnlockableDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            // The identifier becomes the def's cached name, under which it is registered.
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            contentPack.unlockableDefs.Add(new[] { unlockableDef });
            return unlockableDef;
        }

        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;
            contentPack.buffDefs.Add(new[] { buffDef });
            return buffDef;
        }

        public static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            // The def wraps the given prefab and is returned so the caller can refer to the
            // registered effect.
            EffectDef effectDef = new EffectDef(effectPrefab);
            contentPack.effectDefs.Add(new[] { effectDef });
            return effectDef;
        }

        public static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef networkSoundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            networkSoundEventDef.name = eventName;
            // The def's object name and the sound event it plays are the same string.
            networkSoundEventDef.eventName = eventName;
            contentPack.networkSoundEventDefs.Add(new[] { networkSoundEventDef });
            return networkSoundEventDef;
        }
    }

    /// <summary>
    /// Registered with the game's ContentManager; copies the collected content into the game's pack.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        public string identifier => RasputinPlugin.MODUID;

        /// <summary>
        /// The game invokes the event with its own add callback, and the lambda passes this
        /// provider to it; this must run before the game collects providers.
        /// </summary>
        public void Initialize() => ContentManager.collectContentPackProviders += add => add(this);

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // Only the identifier is set here; the content itself was gathered earlier through the
            // Content helpers.
            Content.contentPack.identifier = identifier;
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies every collection of the static pack into the pack the game reads, so later
            // additions to Content are not seen.
            ContentPack.Copy(Content.contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // There is nothing left to finalize, so it reports completion at once.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
