/*
 * A melee state driven by its own stopwatch. The stopwatch advances by delta time except during
 * hit stop, which delays the attack window and the exit by however long the pause lasts. The first
 * tick inside the window plays the swing and its recoil. Each window tick fires the OverlapAttack
 * on the authority, and a hit adds a hop and hit stop. swingIndex travels with the state over the
 * network, so every copy plays the same slash.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace BansheeMod.Modules.BaseStates
{
    /// <summary>
    /// A stepped melee swing: the stepped skill hands it its swingIndex. Between attackStartPercentTime
    /// and attackEndPercentTime of its duration it hits what is in the named hit box group, each
    /// target once; a hit pauses the swing (hit stop) and hops an airborne attacker. After
    /// earlyExitPercentTime the next swing may interrupt it.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int swingIndex;

        protected string hitboxGroupName = "MeleeHitbox";

        protected DamageTypeCombo damageType = DamageType.Generic;
        protected DamageSource damageSource = DamageSource.Primary;
        protected float damageCoefficient = 2f;
        protected float procCoefficient = 1f;
        protected float pushForce = 300f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 0.4f;
        /// <summary>When set, an airborne swing ends as soon as its attack window closes.</summary>
        protected bool shortenAirborneRecovery;
        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.75f;
        protected float hitHopVelocity = 4f;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingMuzzle1";
        protected string playbackRateParam = "Slash.playbackRate";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        protected float duration;
        protected float stopwatch;
        protected bool hasFired;
        protected bool inHitPause;
        protected Animator animator;

        private float hitPauseTimer;
        private bool hasHopped;
        private Vector3 storedVelocity;
        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1.25, a baseDuration of 1 lasts 0.8 s. With the default fractions
            // the window then opens at 0.16 s and closes at 0.32 s.
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            characterBody.SetAimTimer(duration + 0.5f);
            PlayAttackAnimation();

            DamageTypeCombo attackDamageType = damageType;
            // The chosen damageSource is put on the combo that the attack uses.
            attackDamageType.damageSource = damageSource;
            // This picks the model's HitBoxGroup with the name hitboxGroupName. If none matches,
            // the attack gets null.
            HitBoxGroup hitBoxGroup = System.Array.Find(GetModelTransform().GetComponents<HitBoxGroup>(), group => group.groupName == hitboxGroupName);
            attack = new OverlapAttack
            {
                damageType = attackDamageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = teamComponent.teamIndex,
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = hitBoxGroup,
                isCrit = RollCrit(),
                impactSound = impactSound
            };
        }

        protected virtual void PlayAttackAnimation()
        {
            // Swing 0 plays Slash1 and swing 1 plays Slash2. The rate parameter stretches the clip
            // to fill duration.
            PlayCrossfade("Gesture, Override", "Slash" + (1 + swingIndex), playbackRateParam, duration, 0.05f);
        }

        protected virtual void PlaySwingEffect()
        {
            Util.PlaySound(swingSoundString, gameObject);
            Transform muzzle = FindModelChild(muzzleString);
            if (swingEffectPrefab && muzzle)
            {
                EffectManager.SpawnEffect(swingEffectPrefab, new EffectData { origin = muzzle.position, rotation = muzzle.rotation }, false);
            }
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);
            // hasHopped allows one hop per swing even when several ticks hit.
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    SmallHop(characterMotor, hitHopVelocity);
                }
                hasHopped = true;
            }
            // Velocity is stored only when not already paused. A second hit during the pause would
            // otherwise store the zero velocity forced below.
            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor.velocity;
                // The pause shrinks with attack speed: 0.012 s at attack speed 1.5 gives 0.008 s.
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        protected virtual void FireAttack()
        {
            // OnHitEnemyAuthority runs only when this call's Fire reports a hit.
            if (isAuthority && attack.Fire())
            {
                OnHitEnemyAuthority();
            }
        }

        private void EnterAttack()
        {
            hasFired = true;
            PlaySwingEffect();
            if (isAuthority)
            {
                AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }
        }

        private void RemoveHitstop()
        {
            inHitPause = false;
            characterMotor.velocity = storedVelocity;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The timer counts down on every tick, even when no pause is running. It is set again
            // before each pause, so a negative value here does no harm.
            hitPauseTimer -= GetDeltaTime();
            if (inHitPause && hitPauseTimer <= 0f)
            {
                RemoveHitstop();
            }
            if (inHitPause)
            {
                // Zeroing the velocity each tick holds the attacker in place. RemoveHitstop puts
                // back the stored velocity.
                characterMotor.velocity = Vector3.zero;
            }
            else
            {
                stopwatch += GetDeltaTime();
            }

            bool attackStarted = stopwatch >= duration * attackStartPercentTime;
            bool attackEnded = stopwatch >= duration * attackEndPercentTime;
            // This fires on every tick inside the window. If a long tick jumps past the whole
            // window, it still fires once: with duration 1, the stopwatch going from 0.15 to 0.45
            // finds the window ended but hasFired false, so it enters and fires. On the next tick
            // hasFired is true, so it stops.
            if (attackStarted && (!attackEnded || !hasFired))
            {
                if (!hasFired) EnterAttack();
                FireAttack();
            }

            // With shortenAirborneRecovery on, an airborne swing of duration 1 ends at 0.4 s when
            // its window closes, not at 1 s.
            if (isAuthority && (stopwatch >= duration || shortenAirborneRecovery && attackEnded && !isGrounded))
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // If the state is interrupted during hit stop, this puts back the velocity that the
            // pause zeroed.
            if (inHitPause) RemoveHitstop();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // With duration 1 and 0.4, after 0.4 s of stopwatch time any state may interrupt, such
            // as the next swing.
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        /// <summary>
        /// SteppedSkillDef calls this with the step index before the state is entered, so it is set
        /// before OnEnter picks the animation.
        /// </summary>
        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // The reader must read the same field in the same order after the base data.
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}
