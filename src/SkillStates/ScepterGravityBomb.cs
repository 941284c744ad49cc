/*
 * Throws three gravity bomb projectiles in a horizontal fan, using the shared projectile-state
 * flow. OnEnter sets every base parameter before calling base.OnEnter, so they are in place when
 * it runs. The overridden FireProjectile is where the shots leave, on the authority only.
 */
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.Modules.BaseContent.BaseStates;
using EntityStates;
using RoR2.Projectile;
using RoR2;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class ScepterGravityBomb : BaseProjectileState
    {
        public override void OnEnter()
        {
            this.projectilePrefab = BansheeAssets.gravityBombScepter;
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
            if (base.GetModelAnimator())
            {
                base.PlayAnimation("LeftArm, Override", "Throw", "Throw.playbackRate", duration, 0);
            }
        }

        protected override void FireProjectile()
        {
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                aimRay = ModifyProjectileAimRay(aimRay);

                Ray rightAimRay = aimRay;
                Ray leftAimRay = aimRay;

                // With both spreads at 0, only the pitch bonus argument can change the direction.
                // The side rays are built from this adjusted direction, so all three shots share
                // it.
                aimRay.direction = Util.ApplySpread(aimRay.direction, minSpread, maxSpread, 1f, 1f, 0f, this.projectilePitchBonus);
                // The side shots are turned 30° either way around the body's up axis, not the aim
                // ray's, and start from the same origin.
                rightAimRay.direction = Quaternion.AngleAxis(30, characterBody.transform.up) * aimRay.direction; 
                leftAimRay.direction = Quaternion.AngleAxis(-30, characterBody.transform.up) * aimRay.direction;
                
                // Each shot deals damageStat × the configured coefficient and rolls its own crit,
                // so one throw can mix crit and non-crit bombs.
                ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master));
                ProjectileManager.instance.FireProjectile(projectilePrefab, rightAimRay.origin, Util.QuaternionSafeLookRotation(rightAimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master));
                ProjectileManager.instance.FireProjectile(projectilePrefab, leftAimRay.origin, Util.QuaternionSafeLookRotation(leftAimRay.direction), base.gameObject, this.damageStat * this.damageCoefficient, this.force, Util.CheckRoll(this.critStat, base.characterBody.master));
            }
        }

        /// <summary>
        /// PrioritySkill is the lowest interrupt priority that may replace the throw.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
