/*
 * Base of a mastery achievement: while the local player's body is the required character, a run
 * that ends in a win or an obliteration on a difficulty scaling at least the required coefficient
 * grants the achievement.
 */
using RoR2;
using RoR2.Achievements;

namespace SpartanMod.Modules.Achievements
{
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }
        public abstract float RequiredDifficultyCoefficient { get; }

        public override BodyIndex LookUpRequiredBodyIndex() => BodyCatalog.FindBodyIndex(RequiredCharacterBody);

        public override void OnBodyRequirementMet()
        {
            base.OnBodyRequirementMet();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnBodyRequirementBroken()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnBodyRequirementBroken();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            GameEndingDef ending = runReport.gameEnding;
            if (!ending || !(ending.isWin || ending == RoR2Content.GameEndings.ObliterationEnding))
            {
                return;
            }
            DifficultyDef difficulty = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            if (difficulty != null && difficulty.scalingValue >= RequiredDifficultyCoefficient)
            {
                Grant();
            }
        }
    }
}
