/*
 * Grants the unlock when a teleporter finishes charging while no player-controlled body has landed
 * after leaving stable ground. The hooks for leaving ground and for landing set two shared flags,
 * a stage start clears them, and the teleporter-charged handler reads them. The hooks are attached
 * in OnInstall and detached in OnUninstall, so the flags change only while installed.
 */
using RoR2;
using RoR2.Achievements;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.Achievements
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 2, null)]
    public class BansheeUnlockAchievement : BaseAchievement
    {
        public const string identifier = "CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT";
        public const string unlockableIdentifier = "CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT";

        /// <summary>
        /// Landing counts as a failure only after this has been set.
        /// </summary>
        private bool hasLeftGroundOnce = false;
        private bool hasFailed = false;
        public override void OnInstall()
        {
            base.OnInstall();
            On.RoR2.CharacterMotor.OnLeaveStableGround += CharacterMotor_OnLeaveStableGround;
            On.RoR2.CharacterMotor.OnLanded += CharacterMotor_OnLanded;
            TeleporterInteraction.onTeleporterChargedGlobal += OnTeleporterCharged;
            RoR2.Stage.onStageStartGlobal += Stage_onStageStartGlobal;
        }

        private void Stage_onStageStartGlobal(RoR2.Stage obj)
        {
            hasLeftGroundOnce = false;
            hasFailed = false;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            On.RoR2.CharacterMotor.OnLeaveStableGround -= CharacterMotor_OnLeaveStableGround;
            On.RoR2.CharacterMotor.OnLanded -= CharacterMotor_OnLanded;
            TeleporterInteraction.onTeleporterChargedGlobal -= OnTeleporterCharged;
            RoR2.Stage.onStageStartGlobal -= Stage_onStageStartGlobal;
        }

        private void CharacterMotor_OnLanded(On.RoR2.CharacterMotor.orig_OnLanded orig, CharacterMotor self)
        {
            orig(self);
            // Both flags are shared by every player-controlled body, so any player's jump and
            // landing fails the attempt for all.
            if (self.body.isPlayerControlled)
            {
                // A landing without a prior leave of stable ground, such as a fall-in at spawn,
                // does not fail.
                if (hasLeftGroundOnce)
                {
                    hasFailed = true;
                }
            }
        }

        private void CharacterMotor_OnLeaveStableGround(On.RoR2.CharacterMotor.orig_OnLeaveStableGround orig, CharacterMotor self)
        {
            orig(self);
            if (self.body.isPlayerControlled)
            {
                hasLeftGroundOnce = true;
            }
        }

        private void OnTeleporterCharged(TeleporterInteraction teleporterInteraction)
        {
            if (!hasFailed)
            {
                Grant();
            }
            else
            {
                // Clearing both flags after a failed charge lets a later charge succeed without
                // waiting for a new stage.
                hasFailed = false;
                hasLeftGroundOnce = false;
            }
        }
    }
}
