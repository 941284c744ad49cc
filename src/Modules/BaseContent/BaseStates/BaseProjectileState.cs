/*
 * A one-shot projectile skill set up through its public fields. OnEnter scales the duration and
 * the firing delay by attack speed. FixedUpdate fires at most once when the delay has passed and
 * returns to the main state when the duration is over. Subclasses can override PlayAnimation,
 * ModifyProjectileAimRay and FireProjectile. Only the authority spawns the projectile and ends the
 * state.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace BansheeMod.Modules.BaseContent.BaseStates
{
    /// <summary>
    /// Fires projectilePrefab once, after the delay, along the aim with spread and pitch bonus, for
    /// damageStat * damageCoefficient; the state lasts baseDuration scaled by attack speed.
    /// </summary>
    public class BaseProjectileState : BaseSkillState
    {
        public GameObject projectilePrefab;
        public float damageCoefficient;
        public float force;
        public float minSpread;
        public float maxSpread;
        public float baseDuration = 1f;
        public float recoilAmplitude;
        public string attackSoundString = "";
        public float projectilePitchBonus;
        public float baseDelayBeforeFiringProjectile;
        /// <summary>The model child the projectile leaves from; empty fires from the aim origin.</summary>
        public string targetMuzzle = "";

        protected float duration;
        protected float delayBeforeFiringProjectile;
        protected bool firedProjectile;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, baseDuration 1 at attack speed 2 gives 0.5 s, and a 0.4 s base delay
            // becomes 0.2 s.
            duration = baseDuration / attackSpeedStat;
            delayBeforeFiringProjectile = baseDelayBeforeFiringProjectile / attackSpeedStat;
            // Aiming is held one second past the state's end.
            characterBody.SetAimTimer(duration + 1f);
            PlayAnimation(duration);
            Util.PlaySound(attackSoundString, gameObject);
        }

        protected virtual void PlayAnimation(float duration)
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // firedProjectile keeps the shot to one even though this runs every tick. With a zero
            // delay it fires on the first tick.
            if (!firedProjectile && fixedAge >= delayBeforeFiringProjectile)
            {
                firedProjectile = true;
                FireProjectile();
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        protected virtual Ray ModifyProjectileAimRay(Ray aimRay)
        {
            Transform muzzle = string.IsNullOrEmpty(targetMuzzle) ? null : FindModelChild(targetMuzzle);
            // If no child has that name, the ray keeps its aim origin.
            if (muzzle) aimRay.origin = muzzle.position;
            return aimRay;
        }

        protected virtual void FireProjectile()
        {
            if (isAuthority)
            {
                Ray aimRay = ModifyProjectileAimRay(GetAimRay());
                // Spread is applied after the muzzle move, so it changes only the direction and
                // never the start point.
                aimRay.direction = Util.ApplySpread(aimRay.direction, minSpread, maxSpread, 1f, 1f, 0f, projectilePitchBonus);
                ProjectileManager.instance.FireProjectile(projectilePrefab, aimRay.origin, Util.QuaternionSafeLookRotation(aimRay.direction), gameObject, damageStat * damageCoefficient, force, RollCrit());
                // The recoil bounds all scale with recoilAmplitude, so zero gives no recoil.
                AddRecoil(-recoilAmplitude, -2f * recoilAmplitude, -recoilAmplitude, recoilAmplitude);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only states of Skill priority or higher can cut this one short.
            return InterruptPriority.Skill;
        }
    }
}
