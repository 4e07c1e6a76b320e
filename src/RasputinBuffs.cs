/*
 * Creates and registers the survivor's buffs, taking each icon from its own asset bundle or from
 * one of the game's buffs, then runs RasputinCaseVariants.Init. That call comes last because the
 * variant code reads the three tier buffs and colors set here. Icon tries an Addressables address
 * and then a legacy resource path, logging failures and returning null, so a missing icon never
 * stops registration.
 */
using EvriNia.Modules;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Rasputin
{
    public static class RasputinBuffs
    {
        public static BuffDef armorBuff;
        public static BuffDef caseCommon;
        public static BuffDef caseRare;
        public static BuffDef caseLegendary;
        public static BuffDef caseSpinning;           // hidden
        public static BuffDef rouletteResult;         // hidden, stackable
        public static BuffDef embedded;
        public static BuffDef flashed;                // debuff
        public static BuffDef adrenaline;
        public static BuffDef unkillable;
        /// <summary>
        /// Tier colors that the case variant buffs share with the tier buffs below.
        /// </summary>
        public static readonly Color commonColor = new Color(0.15f, 1f, 0.45f);
        public static readonly Color rareColor = new Color(1f, 0.15f, 0.15f);
        public static readonly Color legendaryColor = new Color(1f, 0.8f, 0.3f);

        public static void Init(AssetBundle assetBundle)
        {
            armorBuff = Content.CreateAndAddBuff("RasputinDashArmor", Icon("RoR2/Base/Common/bdArmorBoost.asset", "BuffDefs/HiddenInvincibility"), Color.white, false, false);
            caseCommon = Content.CreateAndAddBuff("RasputinCaseCommon", Icon(null, "BuffDefs/WarCryBuff"), commonColor, false, false);
            caseRare = Content.CreateAndAddBuff("RasputinCaseRare", Icon(null, "BuffDefs/CloakSpeed"), rareColor, false, false);
            caseLegendary = Content.CreateAndAddBuff("RasputinCaseLegendary", Icon(null, "BuffDefs/FullCrit"), legendaryColor, false, false);
            caseSpinning = Content.CreateAndAddBuff("RasputinCaseSpinning", Icon(null, "BuffDefs/HiddenInvincibility"), Color.white, false, false);
            caseSpinning.isHidden = true;
            // Tier buffs are hidden so only the variant buff shows on the HUD.
            caseCommon.isHidden = caseRare.isHidden = caseLegendary.isHidden = true;
            rouletteResult = Content.CreateAndAddBuff("RasputinRouletteResult", Icon(null, "BuffDefs/HiddenInvincibility"), Color.white, true, false);
            rouletteResult.isHidden = true;
            // Own gives a plain null when the sprite is absent, so ?? falls through to a game
            // icon. A Unity-destroyed object would not count as null for ??.
            embedded = Content.CreateAndAddBuff("RasputinEmbedded", Own(assetBundle, "texBuffEmbeddedIcon") ?? Icon("RoR2/Base/Common/bdBleeding.asset", "BuffDefs/Bleeding"), new Color(0.82f, 0.86f, 0.92f), true, true);
            flashed = Content.CreateAndAddBuff("RasputinFlashed", Own(assetBundle, "texBuffFlashedIcon") ?? Icon("RoR2/DLC1/Common/Buffs/bdBlinded.asset", "BuffDefs/Cripple"), new Color(1f, 1f, 0.85f), false, true);
            adrenaline = Content.CreateAndAddBuff("RasputinAdrenaline", Own(assetBundle, "texBuffAdrenalineIcon") ?? Icon("RoR2/Base/AttackSpeedOnCrit/bdAttackSpeedOnCrit.asset", "BuffDefs/AttackSpeedOnCrit"), new Color(1f, 0.3f, 0.2f), true, false);
            unkillable = Content.CreateAndAddBuff("RasputinUnkillable", Own(assetBundle, "texBuffUnkillableIcon") ?? Icon("RoR2/Base/Common/bdImmune.asset", "BuffDefs/Immune"), legendaryColor, false, false);
            // Must follow the tier buff creation above, since the variant code indexes those buffs
            // and colors by tier.
            RasputinCaseVariants.Init();
        }

        private static Sprite Own(AssetBundle bundle, string name)
        {
            var sprite = (bundle ? bundle.LoadAsset<Sprite>(name) : null);
            // Maps Unity's destroyed or missing object to a real null, which the ?? fallbacks
            // need.
            return sprite ? sprite : null;
        }

        private static Sprite Icon(string address, string legacyPath)
        {
            // Returns the icon of the first BuffDef that loads, or null if neither source works.
            BuffDef buff = null;
            if (address != null)
            {
                // WaitForCompletion blocks until the asset loads, so the sprite is ready before
                // the buff is created.
                try { buff = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<BuffDef>(address).WaitForCompletion(); }
                catch (System.Exception e) { Log.Warning("Rasputin: buff icon " + address + " failed: " + e.Message); }
            }
            if (!buff && legacyPath != null)
            {
                try { buff = LegacyResourcesAPI.Load<BuffDef>(legacyPath); }
                catch (System.Exception e) { Log.Warning("Rasputin: buff icon " + legacyPath + " failed: " + e.Message); }
            }
            return buff ? buff.iconSprite : null;
        }
    }
}
