/*
 * Runs the same three-hit melee combo as SlashCombo, chosen by swingIndex, but with a different
 * third swing. Swings 0 and 1 configure a plain slash and leave the swing to BaseMeleeAttack.
 * Swing 2 is an upward flight instead of a forward dash. OnEnter lifts the character off the
 * ground and clears its velocity. FixedUpdate then pushes it up through root motion along a speed
 * curve while pinning vertical velocity to 0, and a single server-side wisp orb is launched late
 * in the attack. OnExit restores the body's layer and aim weight, and turns the thrusters off
 * unless the umbrella is on.
 */
using BansheeMod.Modules.BaseStates;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using EntityStates.Mage;
using KinematicCharacterController;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class SlashComboAlt : BaseMeleeAttack
    {
        /// <summary>
        /// Static and shared by every instance. It holds the curve that
        /// FlyUpState.speedCoefficientCurve refers to when this type is initialized, and scales the
        /// upward root motion of swing 2 by the fraction of the duration elapsed.
        /// </summary>
        public static AnimationCurve speedCoefficientCurve = FlyUpState.speedCoefficientCurve;
        /// <summary>
        /// Created only for swing 2; aimWeight stays near 0 through the first half of the attack
        /// and climbs to 1 at the end.
        /// </summary>
        public AnimationCurve aimVelocityCurve;
        protected GameObject swingEffectInstance;
        private int originalLayer;
        /// <summary>
        /// Fetched only for swing 2 and used only under the same check, so swings 0 and 1 never
        /// touch it.
        /// </summary>
        private BansheeComponent bansheeComponent;
        private Transform meleePivot;
        private AimAnimator aimAnimator;
        /// <summary>
        /// Zero until swing 2 sets it to straight up. FixedUpdate multiplies it into root motion,
        /// so for other swings it would add nothing.
        /// </summary>
        private Vector3 flyVector = Vector3.zero;
        /// <summary>
        /// Guards the single wisp launch, because the time check keeps passing on every tick after
        /// it first does.
        /// </summary>
        private bool hasFiredWisp = false;
        public override void OnEnter()
        {
            this.originalLayer = this.gameObject.layer;
            // Swing 2 uses its own alternate dash hitbox group. All values down to the muzzle are
            // assigned before base.OnEnter, so they are in place when the base state begins.
            this.hitboxGroupName = this.swingIndex == 2 ? "MeleeDashAltHitbox" : "MeleeHitbox";
            if (this.swingIndex == 2)
            {
                this.aimVelocityCurve = new AnimationCurve();
                this.aimVelocityCurve.AddKey(0, 0);
                this.aimVelocityCurve.AddKey(0.5f, 0);
                this.aimVelocityCurve.AddKey(1f, 1f);

                this.bansheeComponent = this.GetComponent<BansheeComponent>();
            }

            this.damageType = DamageType.Generic;
            this.damageSource = DamageSource.Primary;
            this.damageCoefficient = this.swingIndex == 2 ? BansheeConfig.swing3DamageCoefficient.Value : BansheeConfig.swingDamageCoefficient.Value;
            this.procCoefficient = 1f;
            this.pushForce = 300f;
            this.bonusForce = Vector3.zero;
            this.baseDuration = 1.1f;
            this.attackStartPercentTime = 0.2f;
            this.attackEndPercentTime = this.swingIndex == 2 ? 0.8f : 0.5f;
            this.earlyExitPercentTime = this.swingIndex == 2 ? 1f : 0.7f;
            this.shortenAirborneRecovery = this.swingIndex != 2;
            this.hitStopDuration = 0.05f;
            // At attack speed 1 the recoil is 2; at attack speed 2 it is 1.
            this.attackRecoil = (2f / this.attackSpeedStat);
            this.hitHopVelocity = 8f;

            this.swingSoundString = this.swingIndex == 2 ? "Play_merc_shift_slice" : "Play_banshee_primary_swing";
            this.hitSoundString = "";
            this.playbackRateParam = "Slash.playbackRate";
            this.swingEffectPrefab = this.swingIndex == 2 ? null : BansheeAssets.umbrellaSwingEffect;
            this.hitEffectPrefab = BansheeAssets.bansheeHitEffect;
            this.impactSound = BansheeAssets.swordImpactSoundEvent.index;

            switch (this.swingIndex)
            {
                case 0:
                    this.muzzleString = "SwingMuzzle1";
                    break;
                case 1:
                    this.muzzleString = "SwingMuzzle2";
                    break;
                case 2:
                    this.muzzleString = "SwingMuzzle2";
                    break;
            }

            // The motor is kept ungrounded for 0.1 seconds and earlier momentum is dropped before
            // the rise begins.
            if(this.swingIndex == 2)
            {
                this.characterMotor.Motor.ForceUnground(0.1f);
                this.characterMotor.velocity = Vector3.zero;
                this.flyVector = Vector3.up;
            }

            base.OnEnter();

            this.meleePivot = this.FindModelChild("MeleePivot");
            if (this.swingIndex == 2)
            {
                this.aimAnimator = this.GetAimAnimator();
            }
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.swingIndex == 2 && this.hasFired)
            {
                // Unlike SlashCombo, thrusters are not turned on at entry; they come on here on
                // the first tick after the attack fires.
                if (!this.bansheeComponent.GetThrustersEnabled())
                {
                    this.bansheeComponent.EnableThrusters();
                }

                if (!this.inHitPause)
                {
                    if (base.characterMotor && base.characterDirection)
                    {
                        // Gives progress after the attack start: with duration 1.1 and start 0.2,
                        // a fixedAge of 0.66 gives (0.66 - 0.22) / 0.88 = 0.5. Here it only feeds
                        // the aim weight.
                        float attackProgress = (base.fixedAge - this.duration * this.attackStartPercentTime) / (this.duration - this.duration * this.attackStartPercentTime);
                        this.aimAnimator.enableAimWeight = true;
                        this.aimAnimator.animatorComponent.SetFloat("aimWeight", this.aimVelocityCurve.Evaluate(attackProgress));
                        // Upward movement comes from root motion, not velocity. Each tick adds
                        // moveSpeedStat times the curve value at fixedAge / duration times the
                        // frame time, so at fixedAge 0.55 with duration 1.1 the curve is read at
                        // 0.5.
                        base.characterMotor.rootMotion += this.flyVector * (this.moveSpeedStat * SlashComboAlt.speedCoefficientCurve.Evaluate(base.fixedAge / this.duration) * base.GetDeltaTime());
                        // Zeroing vertical velocity every tick removes gravity's pull, so the
                        // height gained follows the curve alone.
                        base.characterMotor.velocity.y = 0f;
                    }
                }

                // Reached at 80% of the duration, because swing 2 sets attackEndPercentTime to
                // 0.8.
                if (this.stopwatch >= this.duration * this.attackEndPercentTime && !this.hasFiredWisp)
                {
                    // Marked before the server check, so non-server instances also stop checking.
                    this.hasFiredWisp = true;
                    if (NetworkServer.active)
                    {
                        BansheeOrb wisp = new BansheeOrb()
                        {
                            origin = this.FindModelChild("WispMuzzle").position,
                            damageValue = this.characterBody.damage * BansheeConfig.wispDamageCoefficient.Value,
                            teamIndex = this.characterBody.teamComponent.teamIndex,
                            attacker = this.gameObject,

                            damageColorIndex = DamageColorIndex.Item,
                            scale = 1f,
                            effectType = DevilOrb.EffectType.Wisp,
                            procCoefficient = 1f
                        };

                        // The wisp is launched, and FireWisp played, only when a target is picked
                        // within the configured range; with no target, the one chance is spent
                        // without firing.
                        if (wisp.target = wisp.PickNextTarget(wisp.origin, BansheeConfig.wispTrackingDistance.Value))
                        {
                            wisp.isCrit = Util.CheckRoll(this.characterBody.crit, this.characterBody.master);
                            OrbManager.instance.AddOrb(wisp);

                            this.PlayAnimation("Umbrella, Additive", "FireWisp");
                        }
                    }
                }
            }
        }

        protected override void FireAttack()
        {
            if (base.isAuthority)
            {
                Vector3 direction = base.GetAimRay().direction;
                // Only downward aim is flattened, by half: -0.5 becomes -0.25, while 0.5 stays
                // 0.5.
                direction.y = Mathf.Max(direction.y, direction.y * 0.5f);
                this.meleePivot.rotation = Util.QuaternionSafeLookRotation(direction);
            }
            base.FireAttack();
        }

        protected override void PlaySwingEffect()
        {
            Util.PlaySound(this.swingSoundString, this.gameObject);

            // Swing 2 has no prefab and gets sound only; other swings keep their instance for
            // OnExit to destroy.
            if (this.swingEffectPrefab)
            {
                Transform transform = this.FindModelChild(this.muzzleString);
                if (transform)
                {
                    this.swingEffectInstance = UnityEngine.Object.Instantiate(this.swingEffectPrefab, transform);
                }
            }
        }

        protected override void PlayAttackAnimation()
        {
            switch (this.swingIndex)
            {
                case 0:
                    base.PlayCrossfade("Gesture, Override", "Swing1", this.playbackRateParam, this.duration, this.duration * 0.15f);
                    // The full-body layer joins in only while the character is grounded and not
                    // moving.
                    if (base.isGrounded && !animator.GetBool("isMoving"))
                    {
                        base.PlayCrossfade("FullBody, Override", "Swing1", this.playbackRateParam, this.duration, this.duration * 0.15f);
                    }
                    break;
                case 1:
                    base.PlayCrossfade("Gesture, Override", "Swing2", this.playbackRateParam, this.duration, this.duration * 0.15f);
                    if (base.isGrounded && !animator.GetBool("isMoving"))
                    {
                        base.PlayCrossfade("FullBody, Override", "Swing2", this.playbackRateParam, this.duration, this.duration * 0.15f);
                    }
                    break;
                case 2:
                    base.PlayAnimation("FullBody, Override", "Swing3Alt", this.playbackRateParam, this.duration, this.duration * 0.2f);
                    // After the move to the team's fake layer, RebuildCollidableLayers must run
                    // before the motor's collision checks use the new layer.
                    this.gameObject.layer = LayerIndex.GetAppropriateFakeLayerForTeam(this.teamComponent.teamIndex).intVal;
                    this.characterMotor.Motor.RebuildCollidableLayers();
                    break;
                default:
                    break;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (this.swingEffectInstance) Destroy(this.swingEffectInstance);

            // Only swing 2 changes layers, so the restore and rebuild happen only when needed.
            if (this.gameObject.layer != originalLayer)
            {
                this.gameObject.layer = originalLayer;
                this.characterMotor.Motor.RebuildCollidableLayers();
            }

            if (this.swingIndex == 2)
            {
                aimAnimator.enableAimWeight = false;
                this.aimAnimator.animatorComponent.SetFloat("aimWeight", 1f);

                EntityStateMachine machine = EntityStateMachine.FindByCustomName(this.gameObject, "Umbrella");
                // The thrusters are not turned off when the Umbrella machine is in UmbrellaOn or
                // when no such machine is found.
                if (machine && machine.state.GetType() != typeof(UmbrellaOn))
                {
                    this.bansheeComponent.DisableThrusters();
                }
            }
        }
    }
}
