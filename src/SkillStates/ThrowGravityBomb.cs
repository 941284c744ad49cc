/*
 * Throws a gravity bomb projectile: OnEnter fills BaseProjectileState's settings with no spread,
 * force or recoil and a 0.5 second base duration, then hands over to the base state.
 */
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.Modules.BaseContent.BaseStates;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class ThrowGravityBomb : BaseProjectileState
    {
        public override void OnEnter()
        {
            this.projectilePrefab = BansheeAssets.gravityBomb;
            this.damageCoefficient = BansheeConfig.gravityBombDamageCoefficient.Value;
            this.force = 0f;
            this.minSpread = 0f;
            this.maxSpread = 0f;
            this.baseDuration = 0.5f;
            this.recoilAmplitude = 0f;
            this.attackSoundString = "Play_commando_M2_grenade_throw";
            this.projectilePitchBonus = -10f;
            this.baseDelayBeforeFiringProjectile = 0f;
            this.targetMuzzle = "";
            base.OnEnter();
        }

        protected override void PlayAnimation(float duration)
        {
            // The throw animation plays only when a model animator is found.
            if (base.GetModelAnimator())
            {
                base.PlayAnimation("LeftArm, Override", "Throw", "Throw.playbackRate", duration, 0f);
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // Reports PrioritySkill as the minimum interrupt priority for the throw.
            return EntityStates.InterruptPriority.PrioritySkill;
        }
    }
}
