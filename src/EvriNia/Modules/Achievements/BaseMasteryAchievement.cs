using RoR2;

namespace EvriNia.Modules.Achievements
{
    /// <summary>
    /// Granted when a run ends in a win (obliterating counts) while playing RequiredCharacterBody
    /// on a difficulty scaling at least RequiredDifficultyCoefficient (Monsoon is 3).
    /// </summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex(RequiredCharacterBody);

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onServerGameOver += OnGameOver;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onServerGameOver -= OnGameOver;
            base.OnBodyRequirementBroken();
        }

        private void OnGameOver(Run run, GameEndingDef gameEnding)
        {
            if (!gameEnding || !gameEnding.isWin) return;
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient)
                Grant();
        }
    }
}
