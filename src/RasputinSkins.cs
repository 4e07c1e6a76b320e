/*
 * Builds the alternate skins from an asset bundle and keeps the knife material matched to the case
 * tier. Create walks the Alts table and registers each name token. It skips an alt whose body
 * material is missing, and falls back to the base knife material and default icon when
 * alt-specific ones are absent. It can swap the mesh on the renderer named RasputinMesh, then
 * gives the knife renderer the knife material and every other renderer the body material.
 * RasputinKnifeFinishKeeper listens for skin application on its own object and, when the body
 * holds a case buff, overrides the knife material with that tier's finish. DevClearCase strips
 * case buffs from the local player's body on the host.
 */
using System.Collections.Generic;
using EvriNia.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Rasputin
{
    internal static class RasputinSkins
    {
        /// <summary>
        /// id builds the asset and token names, finish selects the knife material, and mesh is an
        /// optional replacement body mesh.
        /// </summary>
        private struct Alt
        {
            public string id;
            public string finish;
            public string name;
            public string mesh;

            public Alt(string id, string finish, string name, string mesh = null)
            {
                this.id = id;
                this.finish = finish;
                this.name = name;
                this.mesh = mesh;
            }
        }

        /// <summary>
        /// Void names a replacement mesh. EnderDragon has none and keeps the default mesh.
        /// </summary>
        private static readonly Alt[] Alts =
        {
            new Alt("Void", "Void", "Void Soldier", "RasputinMeshVoid"),
            new Alt("EnderDragon", "EnderDragon", "Ender Dragon"),
        };

        /// <summary>
        /// Create and the finish keeper both find the knife renderer by this exact name.
        /// </summary>
        public const string KnivesRenderer = "RasputinKnives";

        /// <summary>
        /// Returns a status string describing what happened.
        /// </summary>
        public static string DevClearCase()
        {
            var local = RoR2.LocalUserManager.GetFirstLocalUser();
            var body = local?.cachedBody;
            if (!body)
            {
                return "no body";
            }
            // Buffs are removed on the host alone; on a client the loop below would never end.
            if (!NetworkServer.active)
            {
                return "host only";
            }
            // Counts individual removals, so a buff held with three stacks adds 3.
            int cleared = 0;
            // The variant buffs are case buffs too: their stats apply while any is held.
            var caseBuffs = new List<BuffDef> { RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary };
            foreach (var variant in RasputinCaseVariants.All) caseBuffs.Add(variant.buff);
            foreach (var buff in caseBuffs)
            {
                while (body.HasBuff(buff))
                {
                    body.RemoveBuff(buff);
                    cleared++;
                }
            }
            return "removed " + cleared + " case buffs";
        }

        /// <summary>
        /// Prefers texRasputinSkinDefault and falls back to texMainSkin.
        /// </summary>
        public static Sprite DefaultIcon(AssetBundle bundle)
        {
            return bundle.LoadAsset<Sprite>("texRasputinSkinDefault")
                ?? bundle.LoadAsset<Sprite>("texMainSkin");
        }

        public static List<SkinDef> Create(AssetBundle bundle, CharacterModel.RendererInfo[] defaultInfos, GameObject root)
        {
            var skins = new List<SkinDef>();
            foreach (var alt in Alts)
            {
                // For EnderDragon this gives QUARINIA_RASPUTIN_SKIN_ENDERDRAGON_NAME.
                string nameToken = "QUARINIA_RASPUTIN_SKIN_" + alt.id.ToUpperInvariant() + "_NAME";
                // Registered before the material check, so the token exists even when the skin is
                // skipped.
                EvriNia.Modules.Language.Add(nameToken, alt.name);

                // Checks for the material before loading it, so a missing one skips the skin with
                // a warning.
                if (!bundle.LoadAsset<Material>("matRasputin_" + alt.id))
                {
                    Log.Warning("Rasputin skin " + alt.id + ": matRasputin_" + alt.id + " is not in the bundle, skin skipped");
                    continue;
                }
                Material mat = Materials.LoadMaterial(bundle, "matRasputin_" + alt.id);
                // For EnderDragon this tries matRasputinKnives_EnderDragon first, then the base
                // matRasputinKnives.
                Material knives = bundle.LoadAsset<Material>("matRasputinKnives_" + alt.finish)
                    ? Materials.LoadMaterial(bundle, "matRasputinKnives_" + alt.finish)
                    : Materials.LoadMaterial(bundle, "matRasputinKnives");
                Sprite icon = bundle.LoadAsset<Sprite>("texRasputinSkin" + alt.id) ?? DefaultIcon(bundle);

                SkinDef skin = EvriNia.Modules.Skins.CreateSkinDef(nameToken, icon, defaultInfos, root);
                skin.name = "skinRasputin" + alt.id;

                if (!string.IsNullOrEmpty(alt.mesh))
                {
                    Mesh bodyMesh = bundle.LoadAsset<Mesh>(alt.mesh);
                    if (bodyMesh)
                    {
                        var replacements = new List<SkinDef.MeshReplacement>();
                        // Matches by the exact renderer name RasputinMesh among the renderer infos
                        // the new skin holds.
                        foreach (var info in skin.rendererInfos)
                        {
                            if (info.renderer && info.renderer.name == "RasputinMesh")
                            {
                                replacements.Add(new SkinDef.MeshReplacement
                                {
                                    renderer = info.renderer,
                                    mesh = bodyMesh,
                                });
                            }
                        }
                        // If no renderer matches, only a warning is logged and the default mesh
                        // stays.
                        if (replacements.Count > 0)
                        {
                            skin.meshReplacements = replacements.ToArray();
                        }
                        else
                        {
                            Log.Warning("Rasputin skin " + alt.id + ": no RasputinMesh renderer found for mesh replacement");
                        }
                    }
                    else
                    {
                        Log.Warning("Rasputin skin " + alt.id + ": mesh " + alt.mesh + " not in bundle");
                    }
                }

                // Writing through infos[i] changes the skin's own array in place; a copied struct
                // from foreach would not stick.
                var infos = skin.rendererInfos;
                for (int i = 0; i < infos.Length; i++)
                {
                    Renderer renderer = infos[i].renderer;
                    infos[i].defaultMaterial = renderer && renderer.name == KnivesRenderer ? knives : mat;
                }
                skins.Add(skin);
            }
            return skins;
        }
    }

    /// <summary>
    /// Sits on the model object next to ModelSkinController and CharacterModel, and gets both in
    /// Awake.
    /// </summary>
    internal sealed class RasputinKnifeFinishKeeper : MonoBehaviour
    {
        /// <summary>
        /// Reflection handle to CharacterModel's non-public materialsDirty field. It is null if
        /// that field is not found, and the final SetValue is then skipped.
        /// </summary>
        private static readonly System.Reflection.FieldInfo materialsDirty =
            typeof(CharacterModel).GetField("materialsDirty", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        private ModelSkinController skins;
        private CharacterModel model;

        private void Awake()
        {
            this.skins = this.GetComponent<ModelSkinController>();
            this.model = this.GetComponent<CharacterModel>();
            if (this.skins)
            {
                this.skins.onSkinApplied += this.OnSkinApplied;
            }
        }

        /// <summary>
        /// Unsubscribes so the skin controller stops calling back into a destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            if (this.skins)
            {
                this.skins.onSkinApplied -= this.OnSkinApplied;
            }
        }

        /// <summary>
        /// Runs after a skin is applied and replaces that skin's knife material. The skin index is
        /// not used.
        /// </summary>
        private void OnSkinApplied(int index)
        {
            int tier = RasputinKit.CaseTier(this.model ? this.model.body : null);
            // With no case buff, or no finish for the tier, the skin's own knife material stays.
            if (tier < 0 || RasputinAssets.knifeFinishes == null || tier >= RasputinAssets.knifeFinishes.Length)
            {
                return;
            }
            Material finish = RasputinAssets.knifeFinishes[tier];
            for (int i = 0; i < this.model.baseRendererInfos.Length; i++)
            {
                Renderer r = this.model.baseRendererInfos[i].renderer;
                if (r && r.name == RasputinSkins.KnivesRenderer)
                {
                    // Sets both the base info and the live renderer, so the finish shows at once
                    // and survives the model's next material rebuild.
                    this.model.baseRendererInfos[i].defaultMaterial = finish;
                    r.sharedMaterial = finish;
                }
            }
            // Flags the model to refresh its materials.
            materialsDirty?.SetValue(this.model, true);
        }
    }
}
