/*
 * Checks the survivor's two achievements through the shared game host. The unlock is granted when
 * a teleporter is charged without a landing since leaving the ground. Mastery is granted on a won
 * run at Hard, and not on a loss or on Normal.
 */
using System.Linq;
using RoR2;
using Stubs;
using Xunit;

namespace BansheeMod.Tests
{
    public class AchievementTests
    {
        private const string unlock = "CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT";
        private const string mastery = "CYRAVIO_BANSHEE_masteryAchievement";
        private static UserProfile Profile => Host.localUser.userProfile;

        [Fact]
        public void WithUnlockOffTheSurvivorIsLockedUntilATeleporterIsChargedWithoutLanding()
        {
            // Turning the option off keeps the survivor behind its unlockable, so it starts
            // locked.
            Game.Start("[QOL - 02]\nUnlock Banshee = false\n");
            SurvivorDef survivor = SurvivorCatalog.survivorDefs.Single();
            Assert.Equal(unlock, survivor.unlockableDef.cachedName);
            Assert.False(Profile.HasSurvivorUnlocked(survivor));

            // The enemy is 30 m away so it plays no part; the two jump presses keep the body in
            // the air while the teleporter charges.
            var (_, _, input) = Game.Spawn(30f);
            Game.Press(input, Game.Jump, 0.5f);
            Game.Press(input, Game.Jump, 0.5f);
            Host.ChargeTeleporter();
            Assert.True(Profile.HasAchievement(unlock));
            Assert.True(Profile.HasSurvivorUnlocked(survivor));
        }

        [Fact]
        public void ALandingAfterLeavingTheGroundFailsTheChargeWhichThenResets()
        {
            Game.Start();
            var (_, _, input) = Game.Spawn(30f);
            // After 1.5 s the body has come back down, so this landing fails the charge that
            // follows.
            Game.Press(input, Game.Jump, 1.5f);
            Host.ChargeTeleporter();
            Assert.False(Profile.HasAchievement(unlock));

            // This jump lands again, but the new stage clears the failed state, and the charge on
            // it has no later landing, so it grants the achievement.
            Game.Press(input, Game.Jump, 1.5f);
            Host.StartStage();
            Host.ChargeTeleporter();
            Assert.True(Profile.HasAchievement(unlock));
        }

        [Fact]
        public void MasteryIsGrantedOnlyForAWinAtCoefficientThreeOrMore()
        {
            Game.Start();
            Game.Spawn(30f);
            // Only the last call is both a win and on Hard, and only after it does the profile
            // hold the achievement.
            Host.EndRun(false, DifficultyIndex.Hard);
            Host.EndRun(true, DifficultyIndex.Normal);
            Assert.False(Profile.HasAchievement(mastery));
            Host.EndRun(true, DifficultyIndex.Hard);
            Assert.True(Profile.HasAchievement(mastery));
        }
    }
}
