/*
 * Builds and holds this survivor's visual, sound, icon and projectile assets in public static
 * fields, filled once when Init runs. Init stores the asset bundle, registers two network sound
 * events and the sword effects, loads knife materials and skill sprites, and indexes the bundle's
 * case sprites by finish. It then calls LoadEffects, LoadIcons and one builder per projectile.
 * Each builder clones a vanilla projectile through CloneProjectile and retunes its components.
 * Every vanilla lookup goes through LoadVanilla, so a missing asset leaves its field null and the
 * dependent builder returns early instead of throwing. LoadEffects must run before the builders,
 * since the flashbang and smoke grenade read flashEffect, smokeBurstEffect, smokeCloudEffect and
 * smokeMaterial.
 */
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvriNia.Survivors.Rasputin
{
    /// <summary>
    /// Static asset registry; every field is written by Init or by a helper it calls, so reading
    /// fields before Init returns yields null.
    /// </summary>
    public static class RasputinAssets
    {
        public static GameObject swordSwingEffect;
        public static GameObject swordHitImpactEffect;
        public static NetworkSoundEventDef swordHitSoundEvent;
        public static NetworkSoundEventDef ripSound;

        public static GameObject shurikenProjectilePrefab;
        public static GameObject dashKnifeProjectilePrefab;
        public static GameObject kunaiProjectilePrefab;
        public static GameObject flashbangProjectilePrefab;
        public static GameObject molotovProjectilePrefab;
        public static GameObject molotovPoolPrefab;
        public static GameObject smokeGrenadeProjectilePrefab;
        public static GameObject c4ProjectilePrefab;

        public static GameObject flashEffect;
        public static GameObject smokeBurstEffect;
        public static GameObject smokePuffEffect;
        public static GameObject smokeCloudEffect;
        public static GameObject executeEffect;
        public static GameObject rouletteBlastEffect;
        public static GameObject blinkEffect;
        public static GameObject ripHitEffect;
        public static GameObject ripTracerEffect;
        public static GameObject goldenTracerEffect;
        public static GameObject muzzleflashEffect;
        public static GameObject spoonFlickEffect;

        /// <summary>
        /// Copy of the vanilla footstep dust material with a grey ramp; stays null if that material
        /// is not found, and ReGhost then skips the smoke trail.
        /// </summary>
        public static Material smokeMaterial;
        public static GameObject trackingIndicatorPrefab;
        /// <summary>
        /// References the "Mesh" child of the vanilla shiv ghost prefab directly, not a clone of
        /// it.
        /// </summary>
        public static GameObject stuckKnifeMesh;

        public static Sprite iconKunai;
        public static Sprite iconDash;
        public static Sprite iconFlashbang;
        public static Sprite iconMolotov;
        public static Sprite iconSmoke;
        public static Sprite iconRoulette;
        public static Sprite iconC4;
        /// <summary>
        /// Holds the five skill-slot sprites loaded by name in Init, not the texCase_ sprites,
        /// which go into caseIconsByFinish.
        /// </summary>
        public static Sprite[] caseIcons;
        /// <summary>
        /// Three knife materials in the order base, rare, legendary, matching the asset name
        /// suffixes.
        /// </summary>
        public static Material[] knifeFinishes;

        /// <summary>
        /// One parsed case sprite, with the knife and finish segments taken from its asset name.
        /// </summary>
        public struct CaseIcon
        {
            public Sprite sprite;
            public string knife, finish;
        }
        /// <summary>
        /// Maps a finish segment to every case sprite carrying it; a list is created the first time
        /// a finish is seen.
        /// </summary>
        public static Dictionary<string, List<CaseIcon>> caseIconsByFinish = new Dictionary<string, List<CaseIcon>>();

        /// <summary>
        /// Kept so the loading helpers can read from the bundle passed to Init.
        /// </summary>
        private static AssetBundle _assetBundle;

        public static void Init(AssetBundle assetBundle)
        {
            // Stored first because every load below reads from it.
            _assetBundle = assetBundle;
            swordHitSoundEvent = Modules.Content.CreateAndAddNetworkSoundEventDef("HenrySwordHit");
            ripSound = Modules.Content.CreateAndAddNetworkSoundEventDef("Play_bandit2_m2_impact");
            swordSwingEffect = Modules.Asset.LoadEffect(_assetBundle, "HenrySwordSwingEffect", true);
            swordHitImpactEffect = Modules.Asset.LoadEffect(_assetBundle, "ImpactHenrySlash");

            // Material order follows the array literal, so index 0 is the base finish.
            knifeFinishes = new Material[]
            {
                Modules.Materials.LoadMaterial(_assetBundle, "matRasputinKnives"),
                Modules.Materials.LoadMaterial(_assetBundle, "matRasputinKnives_Rare"),
                Modules.Materials.LoadMaterial(_assetBundle, "matRasputinKnives_Legendary")
            };
            caseIcons = new Sprite[]
            {
                _assetBundle.LoadAsset<Sprite>("texRasputinPrimaryIcon"),
                _assetBundle.LoadAsset<Sprite>("texRasputinSecondaryIcon"),
                _assetBundle.LoadAsset<Sprite>("texRasputinUtilityIcon"),
                _assetBundle.LoadAsset<Sprite>("texRasputinSpecialIcon"),
                _assetBundle.LoadAsset<Sprite>("texRasputinPassiveIcon")
            };
            // case icons are named texCase_{knife}_{finish}
            foreach (Sprite s in _assetBundle.LoadAllAssets<Sprite>())
            {
                // Skips every sprite not named with the case prefix, including the five skill
                // icons above.
                if (!s.name.StartsWith("texCase_")) continue;
                // Example: "texCase_knife1_gold" splits into ["texCase", "knife1", "gold"], so
                // knife is "knife1" and finish is "gold"; any segments after the third are
                // ignored.
                string[] p = s.name.Split('_');
                // Names with fewer than three segments, such as "texCase_knife1", have no finish
                // and are skipped.
                if (p.Length < 3) continue;
                // Reuses the existing list for a finish already seen, so several knives with the
                // same finish share one entry.
                if (!caseIconsByFinish.TryGetValue(p[2], out List<CaseIcon> list)) caseIconsByFinish[p[2]] = list = new List<CaseIcon>();
                list.Add(new CaseIcon { sprite = s, knife = p[1], finish = p[2] });
            }
            Log.Debug("Rasputin: loaded case icons for " + caseIconsByFinish.Count + " finishes");


            // Must precede the projectile builders, which read the effects and smoke material set
            // here.
            LoadEffects();
            LoadIcons();
            // Each builder stands alone: one failing to find its vanilla prefab leaves only its
            // own field null.
            CreateShuriken();
            CreateDashKnife();
            CreateKunai();
            CreateFlashbang();
            CreateMolotov();
            CreateSmokeGrenade();
            CreateC4();
        }

        // vanilla assets resolve by Addressables address first, then by legacy path
        public static T LoadVanilla<T>(string address, string legacyPath = null) where T : Object
        {
            // Starts null so the result stays null when both lookups are skipped or fail.
            T asset = null;
            if (!string.IsNullOrEmpty(address))
            {
                // WaitForCompletion blocks until the Addressables load finishes; an exception is
                // logged and the legacy path is tried next.
                try { asset = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<T>(address).WaitForCompletion(); }
                catch (Exception e) { Log.Warning("Rasputin: Addressables " + address + " failed: " + e.Message); }
            }
            // Unity's overloaded boolean test treats a missing or destroyed asset as false, so the
            // legacy path is tried only after the Addressables load produced nothing.
            if (!asset && !string.IsNullOrEmpty(legacyPath))
            {
                try { asset = LegacyResourcesAPI.Load<T>(legacyPath); }
                catch (Exception e) { Log.Warning("Rasputin: legacy " + legacyPath + " failed: " + e.Message); }
            }
            // Logged only after both routes fail; callers must still null-check the returned
            // value.
            if (!asset) Log.Error("Rasputin: could not load vanilla " + typeof(T).Name + " " + address + " / " + legacyPath);
            return asset;
        }

        private static GameObject CloneProjectile(string address, string legacyPath, string newName)
        {
            // Tries the Addressables address first, then the legacy path.
            GameObject orig = LoadVanilla<GameObject>(address, legacyPath);
            // Returns null when the vanilla prefab is missing, which makes each Create method stop
            // before touching components.
            if (!orig) return null;
            // The clone is created with network registration enabled, so instances can be spawned
            // over the network under the new name.
            GameObject proj = PrefabAPI.InstantiateClone(orig, newName, true);
            // Registered as projectile content so the game can spawn it.
            Modules.Content.AddProjectilePrefab(proj);
            return proj;
        }

        private static Sprite SkillIcon(string address)
        {
            SkillDef def = LoadVanilla<SkillDef>(address);
            // Yields null when the SkillDef is missing, leaving the icon field empty.
            return def ? def.icon : null;
        }

        // a grey remap ramp on the footstep dust material keeps the cloud grey
        private static void CreateSmokeCloud(GameObject effectBase)
        {
            // The dust material is reached through the Commando body's FootstepHandler, with each
            // link null-checked in the next lines.
            GameObject commandoBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            FootstepHandler fh = commandoBody ? commandoBody.GetComponentInChildren<FootstepHandler>(true) : null;
            GameObject dust = fh && fh.footstepDustPrefab ? fh.footstepDustPrefab : null;
            ParticleSystemRenderer dustRenderer = dust ? dust.GetComponentInChildren<ParticleSystemRenderer>(true) : null;
            // Without a source material there is no cloud, so smokeMaterial and smokeCloudEffect
            // stay null and the smoke grenade falls back to the vanilla burst effect.
            if (!dustRenderer || !dustRenderer.sharedMaterial)
            {
                Log.Warning("Rasputin: footstep dust material not found, smoke uses Bandit puffs");
                return;
            }
            // A new material copy, so changing its tint and ramp leaves the vanilla footstep dust
            // untouched.
            Material mat = new Material(dustRenderer.sharedMaterial) { name = "matRasputinSmoke" };
            smokeMaterial = mat;
            // A white tint lets the remap ramp alone decide the smoke colour.
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", Color.white);

            // ramp: dark grey to light grey
            Texture2D ramp = new Texture2D(256, 1, TextureFormat.RGBA32, false) { name = "texRasputinSmokeRamp", wrapMode = TextureWrapMode.Clamp };
            // One pixel per step across 256 texels; h runs from 0 at x = 0 to 1 at x = 255.
            for (int x = 0; x < 256; x++)
            {
                float h = x / 255f;
                // Example: x = 128 gives h of about 0.502 and a red channel of about 0.32 + 0.58 *
                // 0.502 = 0.61, a mid grey; alpha stays 1 along the whole ramp.
                ramp.SetPixel(x, 0, Color.Lerp(new Color(0.32f, 0.33f, 0.35f, 1f), new Color(0.9f, 0.91f, 0.92f, 1f), h));
            }
            // Apply uploads the SetPixel writes to the GPU; without it the ramp would not show the
            // written colours.
            ramp.Apply();
            // Only shaders exposing _RemapTex use the ramp; otherwise the smoke keeps the dust
            // colours and a warning is logged.
            if (mat.HasProperty("_RemapTex")) mat.SetTexture("_RemapTex", ramp);
            else Log.Warning("Rasputin: smoke material has no _RemapTex");

            // clone the puff and strip its children, shake, particles and lights
            smokeCloudEffect = PrefabAPI.InstantiateClone(effectBase, "RasputinSmokeCloud", false);
            // ToList copies the children first, because destroying them while enumerating the live
            // transform would change the collection being walked.
            foreach (Transform child in smokeCloudEffect.transform.Cast<Transform>().ToList()) UnityEngine.Object.DestroyImmediate(child.gameObject);
            foreach (Component c in smokeCloudEffect.GetComponents<Component>())
            {
                // Removes the vanilla camera shake, particles and lights, so only the Cloud
                // particle system added below renders.
                if (c is ShakeEmitter || c is ParticleSystemRenderer || c is ParticleSystem || c is Light) UnityEngine.Object.DestroyImmediate(c);
            }
            // Reuses the puff's own timer when there is one, otherwise adds one.
            DestroyOnTimer timer = smokeCloudEffect.GetComponent<DestroyOnTimer>() ?? smokeCloudEffect.AddComponent<DestroyOnTimer>();
            // 14 s outlasts the particles: the last ones are emitted at 4 s and live at most 5.5
            // s, so all are gone by 9.5 s.
            timer.duration = 14f;
            EffectComponent ec = smokeCloudEffect.GetComponent<EffectComponent>();
            // With applyScale off, a scale passed in effect data does not resize the cloud.
            if (ec) ec.applyScale = false;
            VFXAttributes va = smokeCloudEffect.GetComponent<VFXAttributes>();
            if (va) va.vfxPriority = VFXAttributes.VFXPriority.Always;

            GameObject cloudPS = new GameObject("Cloud");
            cloudPS.transform.SetParent(smokeCloudEffect.transform, false);
            ParticleSystem ps = cloudPS.AddComponent<ParticleSystem>();
            // The fresh system is stopped and cleared before its main module is edited, because
            // Unity rejects changing duration while the system is playing.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 4f; main.loop = false; main.playOnAwake = true;
            // Start speed, size and rotation are each picked at random between the two bounds per
            // particle.
            main.startLifetime = new ParticleSystem.MinMaxCurve(4f, 5.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.9f);
            main.startSize = new ParticleSystem.MinMaxCurve(4.5f, 7.5f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.startColor = Color.white;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // A small negative gravity makes the smoke drift slowly upward.
            main.gravityModifier = -0.01f;
            // 40 burst particles plus 12 per second over the 4 s duration gives about 88, well
            // under the 160 cap.
            main.maxParticles = 160;
            var emission = ps.emission;
            emission.rateOverTime = 12f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)40) });
            var shape = ps.shape;
            // A 7-unit hemisphere turned by -90 degrees on X, then squashed to 55 percent on one
            // axis, spreads the cloud wide and low.
            shape.shapeType = ParticleSystemShapeType.Hemisphere; shape.radius = 7f;
            shape.rotation = new Vector3(-90f, 0f, 0f); shape.scale = new Vector3(1f, 1f, 0.55f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient g = new Gradient();
            // Alpha fades in over the first 12 percent of life, holds until 70 percent, then fades
            // to zero, so puffs neither pop in nor vanish abruptly.
            g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.12f), new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = g;
            var size = ps.sizeOverLifetime;
            size.enabled = true;
            // Size grows linearly from 0.55 to 1 times start size; a particle starting at size 6
            // goes from 3.3 to 6 over its life.
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.55f, 1f, 1f));
            ParticleSystemRenderer r = cloudPS.GetComponent<ParticleSystemRenderer>();
            // Uses the grey-ramped material built above for camera-facing billboards.
            r.sharedMaterial = mat; r.renderMode = ParticleSystemRenderMode.Billboard;

            // Registered as an effect def so it can be spawned as an effect.
            Modules.Content.CreateAndAddEffectDef(smokeCloudEffect);
        }
        private static void LoadEffects()
        {
            // Each vanilla effect is used as-is, not cloned; a failed load leaves its field null.
            flashEffect = LoadVanilla<GameObject>("RoR2/Base/StunChanceOnHit/ImpactStunGrenade.prefab", "Prefabs/Effects/ImpactEffects/ImpactStunGrenade");
            smokeBurstEffect = LoadVanilla<GameObject>("RoR2/Base/Bandit2/Bandit2SmokeBomb.prefab");
            executeEffect = LoadVanilla<GameObject>("RoR2/Base/ExecuteLowHealthElite/OmniImpactExecute.prefab");
            rouletteBlastEffect = LoadVanilla<GameObject>("RoR2/Base/Commando/OmniExplosionVFXCommandoGrenade.prefab");
            blinkEffect = LoadVanilla<GameObject>("RoR2/Base/Huntress/HuntressBlinkEffect.prefab");
            ripHitEffect = LoadVanilla<GameObject>("RoR2/Base/Bandit2/HitsparkBandit.prefab");
            ripTracerEffect = LoadVanilla<GameObject>("RoR2/Base/Bandit2/TracerBandit2Shotgun.prefab");
            goldenTracerEffect = LoadVanilla<GameObject>("RoR2/Base/Bandit2/TracerBanditPistol.prefab");
            muzzleflashEffect = LoadVanilla<GameObject>("RoR2/Base/Bandit2/MuzzleflashBandit2.prefab");
            // Falls back to the Bandit hitspark when the Commando hitspark fails to load.
            spoonFlickEffect = LoadVanilla<GameObject>("RoR2/Base/Commando/HitsparkCommando.prefab") ?? ripHitEffect;

            GameObject smokePuff = LoadVanilla<GameObject>("RoR2/Base/Bandit2/Bandit2SmokeBombMini.prefab");
            if (smokePuff)
            {
                // A clone, so removing the shake and shortening the timer leave the vanilla mini
                // smoke bomb unchanged.
                smokePuffEffect = PrefabAPI.InstantiateClone(smokePuff, "RasputinSmokePuff", false);
                ShakeEmitter se = smokePuffEffect.GetComponent<ShakeEmitter>();
                if (se) UnityEngine.Object.DestroyImmediate(se);
                DestroyOnTimer d = smokePuffEffect.GetComponent<DestroyOnTimer>();
                // Only adjusted when the prefab already has a timer; none is added here.
                if (d) d.duration = 3f;
                Modules.Content.CreateAndAddEffectDef(smokePuffEffect);
                // The cloud is built from the unmodified vanilla puff, not from the clone above,
                // and only when that puff loaded.
                CreateSmokeCloud(smokePuff);
            }

            GameObject indicator = LoadVanilla<GameObject>("RoR2/Base/Huntress/HuntressTrackingIndicator.prefab", "Prefabs/HuntressTrackingIndicator");
            if (indicator)
            {
                // Cloned so the colour change below does not alter the Huntress indicator.
                trackingIndicatorPrefab = PrefabAPI.InstantiateClone(indicator, "RasputinTrackingIndicator", false);
                foreach (SpriteRenderer sr in trackingIndicatorPrefab.GetComponentsInChildren<SpriteRenderer>(true))
                    sr.color = new Color(1f, 0.25f, 0.2f, sr.color.a);
            }
            GameObject shiv = LoadVanilla<GameObject>("RoR2/Base/Bandit2/Bandit2ShivGhost.prefab", "Prefabs/ProjectileGhosts/Bandit2ShivGhost");
            if (shiv)
            {
                Transform t = shiv.transform.Find("Mesh");
                // Null when the ghost lacks a child named "Mesh".
                stuckKnifeMesh = t ? t.gameObject : null;
            }
        }

        private static void LoadIcons()
        {
            // Each icon is borrowed from a vanilla SkillDef and stays null if that asset fails to
            // load.
            iconKunai = SkillIcon("RoR2/Base/Bandit2/Bandit2SerratedShivs.asset");
            iconDash = SkillIcon("RoR2/Base/Commando/CommandoBodyRoll.asset");
            iconFlashbang = SkillIcon("RoR2/Base/Toolbot/ToolbotBodyStunDrone.asset");
            iconSmoke = SkillIcon("RoR2/Base/Bandit2/ThrowSmokebomb.asset");
            iconRoulette = SkillIcon("RoR2/Base/Bandit2/ResetRevolver.asset");
            EquipmentDef molotov = LoadVanilla<EquipmentDef>("RoR2/DLC1/Molotov/Molotov.asset");
            // The molotov and C4 icons come from an equipment and an item pickup sprite, because
            // those assets are not SkillDefs.
            iconMolotov = molotov ? molotov.pickupIconSprite : null;
            ItemDef c4 = LoadVanilla<ItemDef>("RoR2/Base/StickyBomb/StickyBomb.asset");
            iconC4 = c4 ? c4.pickupIconSprite : null;
        }

        private static void SetDamageType(GameObject projectile, DamageTypeCombo type)
        {
            ProjectileDamage pd = projectile.GetComponent<ProjectileDamage>();
            // Does nothing for a prefab without a ProjectileDamage component.
            if (pd) pd.damageType = type;
        }

        private static DamageTypeCombo Combo(DamageType type, RoR2.DamageSource source)
        {
            // The DamageType converts implicitly to a combo; the source is then set on this local
            // copy, which is returned.
            DamageTypeCombo combo = type;
            combo.damageSource = source;
            return combo;
        }


        private static void CreateShuriken()
        {
            // The shuriken and dash knife both clone this same vanilla prefab, each under its own
            // name.
            shurikenProjectilePrefab = CloneProjectile("RoR2/DLC1/PrimarySkillShuriken/ShurikenProjectile.prefab", "Prefabs/Projectiles/ShurikenProjectile", "RasputinShurikenProjectile");
            if (!shurikenProjectilePrefab) return;
            // Tagged as secondary-skill damage.
            SetDamageType(shurikenProjectilePrefab, DamageTypeCombo.GenericSecondary);
            ProjectileController pc = shurikenProjectilePrefab.GetComponent<ProjectileController>();
            if (pc) pc.procCoefficient = 1f;
            // Adds the embed behaviour to the clone only, not the vanilla shuriken.
            shurikenProjectilePrefab.AddComponent<Components.RasputinEmbedOnHit>();
        }

        private static void CreateDashKnife()
        {
            dashKnifeProjectilePrefab = CloneProjectile("RoR2/DLC1/PrimarySkillShuriken/ShurikenProjectile.prefab", "Prefabs/Projectiles/ShurikenProjectile", "RasputinDashKnifeProjectile");
            if (!dashKnifeProjectilePrefab) return;
            ProjectileSimple ps = dashKnifeProjectilePrefab.GetComponent<ProjectileSimple>();
            // At 85 units per second for 4 s the knife can travel up to 340 units before expiring.
            if (ps) { ps.desiredForwardSpeed = 85f; ps.lifetime = 4f; }
            // aim-assist knife: the shuriken steers toward targets in front of it
            foreach (ProjectileSteerTowardTarget steer in dashKnifeProjectilePrefab.GetComponents<ProjectileSteerTowardTarget>()) steer.rotationSpeed = 900f;
            foreach (ProjectileDirectionalTargetFinder finder in dashKnifeProjectilePrefab.GetComponents<ProjectileDirectionalTargetFinder>())
            {
                // Targets are sought out to the dash knife range; with target loss disallowed, a
                // found target is kept rather than dropped.
                finder.lookRange = RasputinStaticValues.dashKnifeRange;
                finder.allowTargetLoss = false;
            }
            SetDamageType(dashKnifeProjectilePrefab, DamageTypeCombo.GenericUtility);
            // The vanilla shiv ghost is assigned directly as the visual, replacing the shuriken
            // look.
            GameObject ghost = LoadVanilla<GameObject>("RoR2/Base/Bandit2/Bandit2ShivGhost.prefab", "Prefabs/ProjectileGhosts/Bandit2ShivGhost");
            ProjectileController pc = dashKnifeProjectilePrefab.GetComponent<ProjectileController>();
            // Keeps the shuriken's own ghost if either the controller or the shiv ghost is
            // missing.
            if (pc && ghost) pc.ghostPrefab = ghost;
            dashKnifeProjectilePrefab.AddComponent<Components.RasputinEmbedOnHit>();
        }

        private static void CreateKunai()
        {
            kunaiProjectilePrefab = CloneProjectile("RoR2/Base/Bandit2/Bandit2ShivProjectile.prefab", "Prefabs/Projectiles/Bandit2ShivProjectile", "RasputinKunaiProjectile");
            if (!kunaiProjectilePrefab) return;
            ProjectileSimple ps = kunaiProjectilePrefab.GetComponent<ProjectileSimple>();
            // Only speed is changed; lifetime stays as on the vanilla shiv.
            if (ps) ps.desiredForwardSpeed = RasputinStaticValues.kunaiSpeed;
            // Tagged as primary-skill damage.
            SetDamageType(kunaiProjectilePrefab, DamageTypeCombo.GenericPrimary);
            ProjectileController pc = kunaiProjectilePrefab.GetComponent<ProjectileController>();
            if (pc) pc.procCoefficient = 1f;
            kunaiProjectilePrefab.AddComponent<Components.RasputinEmbedOnHit>();
        }

        private static void CreateFlashbang()
        {
            flashbangProjectilePrefab = CloneProjectile("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab", "Prefabs/Projectiles/CommandoGrenadeProjectile", "RasputinFlashbangProjectile");
            if (!flashbangProjectilePrefab) return;
            ProjectileImpactExplosion pie = flashbangProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (pie)
            {
                // With no falloff, every target inside the radius takes the full blast.
                pie.blastRadius = RasputinStaticValues.flashBlastRadius;
                pie.blastDamageCoefficient = 1f;
                pie.falloffModel = BlastAttack.FalloffModel.None;
                pie.bonusBlastForce = Vector3.zero;
                // Detonation comes at the fuse delay after first impact, or at 2.5 s if it never
                // hits anything.
                pie.timerAfterImpact = true;
                pie.lifetimeAfterImpact = RasputinStaticValues.flashFuseAfterImpact;
                pie.lifetime = 2.5f;
                // Impact and explosion effects become the stun grenade flash only when it loaded;
                // otherwise the vanilla grenade effects stay.
                if (flashEffect)
                {
                    pie.impactEffect = flashEffect;
                    pie.explosionEffect = flashEffect;
                }
            }
            // Stuns for one second and counts as secondary-skill damage.
            SetDamageType(flashbangProjectilePrefab, Combo(DamageType.Stun1s, RoR2.DamageSource.Secondary));
            flashbangProjectilePrefab.AddComponent<Components.RasputinFlashbang>();
            // Swaps in a cloned ghost with a near-white tint.
            ReGhost(flashbangProjectilePrefab, "RasputinFlashbangGhost", new Color(1f, 1f, 0.92f));
        }

        private static void CreateMolotov()
        {
            // The burning pool is cloned first so the bottle below can spawn it as its child
            // projectile.
            molotovPoolPrefab = CloneProjectile("RoR2/DLC1/Molotov/MolotovProjectileDotZone.prefab", "Prefabs/Projectiles/MolotovProjectileDotZone", "RasputinMolotovPool");
            molotovProjectilePrefab = CloneProjectile("RoR2/DLC1/Molotov/MolotovSingleProjectile.prefab", "Prefabs/Projectiles/MolotovSingleProjectile", "RasputinMolotovProjectile");
            // Without the bottle there is nothing to throw, so the method stops here.
            if (!molotovProjectilePrefab) return;
            // A single burn combo is shared by the pool and the bottle so both ignite and both
            // count as secondary damage.
            DamageTypeCombo burn = Combo(DamageType.IgniteOnHit, RoR2.DamageSource.Secondary);
            if (molotovPoolPrefab)
            {
                SetDamageType(molotovPoolPrefab, burn);
                ProjectileDotZone dotZone = molotovPoolPrefab.GetComponent<ProjectileDotZone>();
                // The pool's lifetime comes from the static molotov pool duration.
                if (dotZone) dotZone.lifetime = RasputinStaticValues.molotovPoolDuration;
            }
            SetDamageType(molotovProjectilePrefab, burn);
            ProjectileSimple ps = molotovProjectilePrefab.GetComponent<ProjectileSimple>();
            if (ps) ps.desiredForwardSpeed = 40f;
            ProjectileImpactExplosion pie = molotovProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (pie)
            {
                if (molotovPoolPrefab)
                {
                    // The bottle spawns exactly one pool at full damage that inherits the burn
                    // damage type; if the pool failed to load, the vanilla child settings remain.
                    pie.childrenProjectilePrefab = molotovPoolPrefab;
                    pie.fireChildren = true;
                    pie.childrenCount = 1;
                    pie.childrenDamageCoefficient = 1f;
                    pie.childrenInheritDamageType = true;
                }
                // The bottle detonates 4 s after launch if it has not landed.
                pie.lifetime = 4f;
            }
        }

        private static void CreateSmokeGrenade()
        {
            smokeGrenadeProjectilePrefab = CloneProjectile("RoR2/Base/Commando/CommandoGrenadeProjectile.prefab", "Prefabs/Projectiles/CommandoGrenadeProjectile", "RasputinSmokeGrenadeProjectile");
            if (!smokeGrenadeProjectilePrefab) return;
            ProjectileImpactExplosion pie = smokeGrenadeProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (pie)
            {
                // A tiny radius with zero damage and proc means the burst only marks the landing
                // point.
                pie.blastRadius = 0.5f;
                pie.blastDamageCoefficient = 0f;
                pie.blastProcCoefficient = 0f;
                pie.bonusBlastForce = Vector3.zero;
                pie.timerAfterImpact = true;
                // Detonates 0.08 s after the first impact, or 2.5 s after launch if it never hits
                // anything.
                pie.lifetimeAfterImpact = 0.08f;
                pie.lifetime = 2.5f;
                // When the custom cloud exists the vanilla burst is not played here; it serves
                // only as a fallback when the cloud could not be built.
                pie.impactEffect = smokeCloudEffect ? null : smokeBurstEffect;
                pie.explosionEffect = smokeCloudEffect ? null : smokeBurstEffect;
            }
            SetDamageType(smokeGrenadeProjectilePrefab, DamageTypeCombo.GenericUtility);
            // The smoke trail is added only if CreateSmokeCloud produced smokeMaterial earlier.
            ReGhost(smokeGrenadeProjectilePrefab, "RasputinSmokeGrenadeGhost", new Color(0.75f, 0.77f, 0.8f), true);
            ProjectileController pc = smokeGrenadeProjectilePrefab.GetComponent<ProjectileController>();
            // Zero proc coefficient so hits from this grenade trigger no on-hit items.
            if (pc) pc.procCoefficient = 0f;
            smokeGrenadeProjectilePrefab.AddComponent<Components.RasputinSmokeGrenade>();
        }

        // tints the ghost and optionally hangs a smoke stream off it
        private static void ReGhost(GameObject projectile, string name, Color tint, bool smokeTrail = false)
        {
            // Gives up, leaving the vanilla ghost, when there is no controller or ghost prefab.
            ProjectileController pc = projectile.GetComponent<ProjectileController>();
            if (!pc || !pc.ghostPrefab) return;
            // A clone, so retinting never reaches the vanilla ghost shared by other projectiles.
            GameObject ghost = PrefabAPI.InstantiateClone(pc.ghostPrefab, name, false);
            foreach (TrailRenderer tr in ghost.GetComponentsInChildren<TrailRenderer>(true))
            {
                // Colours are replaced while each trail's own start and end alpha is kept.
                tr.startColor = new Color(tint.r, tint.g, tint.b, tr.startColor.a);
                tr.endColor = new Color(tint.r, tint.g, tint.b, tr.endColor.a);
                if (tr.sharedMaterial && tr.sharedMaterial.HasProperty("_TintColor"))
                {
                    // The material is duplicated before tinting, so the vanilla trail material
                    // shared with other prefabs keeps its colour.
                    tr.sharedMaterial = new Material(tr.sharedMaterial);
                    tr.sharedMaterial.SetColor("_TintColor", tint);
                }
            }
            foreach (Light l in ghost.GetComponentsInChildren<Light>(true)) l.color = tint;
            if (smokeTrail && smokeMaterial)
            {
                GameObject trail = new GameObject("SmokeTrail");
                trail.transform.SetParent(ghost.transform, false);
                ParticleSystem tps = trail.AddComponent<ParticleSystem>();
                // Stopped before its main module is edited, because Unity rejects changing
                // duration while the system is playing.
                tps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                var main = tps.main;
                main.duration = 5f; main.loop = true; main.playOnAwake = true;
                main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
                main.startSpeed = new ParticleSystem.MinMaxCurve(0.1f, 0.5f);
                main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 0.95f);
                main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.gravityModifier = -0.02f;
                main.maxParticles = 140;
                var emission = tps.emission;
                // Emits 24 puffs per second plus 5 per unit travelled, so a fast grenade leaves a
                // denser trail.
                emission.rateOverTime = 24f; emission.rateOverDistance = 5f;
                var shape = tps.shape;
                shape.shapeType = ParticleSystemShapeType.Sphere; shape.radius = 0.08f;
                var col = tps.colorOverLifetime;
                col.enabled = true;
                Gradient g = new Gradient();
                g.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                          new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0.6f, 0.4f), new GradientAlphaKey(0f, 1f) });
                col.color = g;
                var size = tps.sizeOverLifetime;
                size.enabled = true;
                // Puffs widen from 0.6 to 2.4 times start size, so a 0.5 puff ends at 1.2.
                size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 2.4f));
                ParticleSystemRenderer r = trail.GetComponent<ParticleSystemRenderer>();
                r.sharedMaterial = smokeMaterial; r.renderMode = ParticleSystemRenderMode.Billboard;
            }
            // The controller now spawns the tinted clone as its visual.
            pc.ghostPrefab = ghost;
        }

        private static void CreateC4()
        {
            c4ProjectilePrefab = CloneProjectile("RoR2/Base/StickyBomb/StickyBomb.prefab", "Prefabs/Projectiles/StickyBomb", "RasputinC4Projectile");
            if (!c4ProjectilePrefab) return;
            ProjectileSimple ps = c4ProjectilePrefab.GetComponent<ProjectileSimple>();
            // The body may fly for 15 s, while the explosion lifetime below is 12 s.
            if (ps) { ps.desiredForwardSpeed = 45f; ps.lifetime = 15f; }
            ProjectileImpactExplosion pie = c4ProjectilePrefab.GetComponent<ProjectileImpactExplosion>();
            if (pie)
            {
                pie.blastRadius = RasputinStaticValues.c4Radius;
                pie.blastDamageCoefficient = 1f;
                // SweetSpot falloff scales damage by distance from the blast centre rather than
                // dealing full damage across the radius.
                pie.falloffModel = BlastAttack.FalloffModel.SweetSpot;
                pie.timerAfterImpact = true;
                pie.lifetimeAfterImpact = RasputinStaticValues.c4Fuse;
                pie.lifetime = 12f;
                // Neither enemies nor terrain detonate or destroy the charge, so it stays until
                // its timer runs out.
                pie.destroyOnEnemy = false;
                pie.detonateOnEnemy = false;
                pie.destroyOnWorld = false;
                // Touching terrain counts as an impact, so the fuse timer starts once it lands.
                pie.impactOnWorld = true;
            }
            SetDamageType(c4ProjectilePrefab, DamageTypeCombo.GenericSpecial);
            ProjectileController pc = c4ProjectilePrefab.GetComponent<ProjectileController>();
            if (pc) pc.procCoefficient = 1f;
            // Adds the rip-on-hit behaviour to this clone only.
            c4ProjectilePrefab.AddComponent<Components.RasputinRipOnHit>();
        }
    }
}
