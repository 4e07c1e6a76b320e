using RoR2;
using UnityEngine;
using EvriNia.Modules;
using EvriNia.Modules.Characters;

namespace EvriNia.Survivors.Rasputin
{
    /// <summary>
    /// Creates the unlock record for the mastery skin, and holds that record so the skin can
    /// require it.
    /// </summary>
    public static class RasputinUnlockables
    {
        //we have these variables because otherwise we lose track of them when this method finishes
        //you'd have to look for them using the names when you need them
        
        public static UnlockableDef characterUnlockableDef = null;
        
        /// <summary>
        /// Stays null until Init runs, so anything reading it must run after Init.
        /// </summary>
        public static UnlockableDef masterySkinUnlockableDef = null;

        /// <summary>
        /// Needs CharacterBase&lt;RasputinSurvivor&gt;.instance and its asset bundle loaded
        /// already, or the sprite lookup fails.
        /// </summary>
        public static void Init()
        {
            masterySkinUnlockableDef = Modules.Content.CreateAndAddUnlockableDef(RasputinTokens.Prefix + "masteryUnlockable",
                Tokens.GetAchievementNameToken(RasputinTokens.Prefix + "masteryAchievement"),
                CharacterBase<RasputinSurvivor>.instance.assetBundle.LoadAsset<Sprite>("texMasteryAchievement"));
        }
    }
}
