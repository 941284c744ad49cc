using RoR2;
using RoR2.Achievements;

namespace BansheeMod.Modules.Achievements
{
    /// <summary>Granted when a run is won with the local user's body being the required body, at a difficulty of at least the required coefficient.</summary>
    public abstract class BaseMasteryAchievement : BaseAchievement
    {
        public abstract string RequiredCharacterBody { get; }

        public abstract float RequiredDifficultyCoefficient { get; }

        public override void OnInstall()
        {
            base.OnInstall();
            Run.onClientGameOverGlobal += OnClientGameOverGlobal;
        }

        public override void OnUninstall()
        {
            Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
            base.OnUninstall();
        }

        private void OnClientGameOverGlobal(Run run, RunReport runReport)
        {
            if (runReport.gameEnding == null || !runReport.gameEnding.isWin) return;
            CharacterBody body = localUser.cachedBody;
            if (!body || body.bodyIndex != BodyCatalog.FindBodyIndex(RequiredCharacterBody)) return;
            if (DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty).scalingValue >= RequiredDifficultyCoefficient)
            {
                Grant();
            }
        }
    }
}
