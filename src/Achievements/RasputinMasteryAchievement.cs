/*
 * Declares the Rasputin mastery achievement. It ties the achievement and unlockable identifiers to
 * the Rasputin body and sets the required difficulty coefficient to 3.
 */
using EvriNia.Modules.Achievements;
using RoR2;

namespace EvriNia.Survivors.Rasputin.Achievements
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class RasputinMasteryAchievement : BaseMasteryAchievement
    {
        public const string identifier = "QUARINIA_RASPUTIN_masteryAchievement";
        public const string unlockableIdentifier = "QUARINIA_RASPUTIN_masteryUnlockable";

        public override string RequiredCharacterBody => RasputinSurvivor.instance.bodyName;

        public override float RequiredDifficultyCoefficient => 3f;
    }
}
