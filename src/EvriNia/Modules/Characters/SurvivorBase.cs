/*
 * Adds the survivor steps after the body prefab and item displays. It clones the display prefab
 * from the asset bundle, then registers a SurvivorDef that links body, display, color, token
 * prefix, unlockable and sort position.
 */
using RoR2;
using UnityEngine;

namespace EvriNia.Modules.Characters
{
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
    {
        public abstract string masterName { get; }

        public abstract string displayPrefabName { get; }

        /// <summary>
        /// Content.CreateSurvivor appends suffixes such as NAME and DESCRIPTION to this prefix.
        /// </summary>
        public abstract string survivorTokenPrefix { get; }

        public abstract UnlockableDef characterUnlockableDef { get; }

        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            InitializeDisplayPrefab();

            InitializeSurvivor();
        }

        protected virtual void InitializeDisplayPrefab()
        {
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName, customRendererInfos);
        }

        protected virtual void InitializeSurvivor()
        {
            BodyInfo info = bodyInfo;
            Content.CreateSurvivor(bodyPrefab, displayPrefab, info.bodyColor, survivorTokenPrefix, characterUnlockableDef, info.sortPosition);
        }
    }
}
