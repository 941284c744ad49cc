/*
 * Runs one swing of a three-hit melee combo, with swingIndex choosing which swing. Swings 0 and 1
 * are plain slashes: they set hitbox, damage, timing, sound and effect values and then let
 * BaseMeleeAttack drive the swing. Swing 2 is a thruster dash. OnEnter fetches the
 * BansheeComponent and the aim animator. Once the hit has fired, FixedUpdate overwrites the motor
 * velocity from two curves and launches one wisp orb on the server. PlayAttackAnimation moves the
 * body onto a fake team layer, and OnExit puts the layer, the aim weight and the thrusters back.
 */
using BansheeMod.Modules.BaseStates;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using HG;
using KinematicCharacterController;
using RoR2;
using RoR2.Orbs;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class SlashCombo : BaseMeleeAttack
    {
        /// <summary>
        /// Static, so one value is shared by every instance. It is the starting forward multiplier
        /// of the swing 2 dash and is lerped down to 0 as the attack progresses.
        /// </summary>
        public static float speedCoefficient = 7f;
        /// <summary>
        /// Built in OnEnter only for swing 2. It maps attack progress (0 to 1) to the vertical
        /// velocity written each tick: low until 0.4, a peak of 40 at 0.5, then settling toward 10
        /// at the end.
        /// </summary>
        public AnimationCurve yVelocityCurve;
        /// <summary>
        /// Also built only for swing 2. It gives the aimWeight fed to the aim animator, which stays
        /// near 0 for the first half of the attack and rises to 1 by its end.
        /// </summary>
        public AnimationCurve aimVelocityCurve;
        protected GameObject swingEffectInstance;
        /// <summary>
        /// Holds the layer the body had on entry, so OnExit can undo the fake team layer set for
        /// swing 2.
        /// </summary>
        private int originalLayer;
        /// <summary>
        /// Fetched only when swingIndex is 2, and every use below sits behind the same check, so it
        /// stays null for swings 0 and 1.
        /// </summary>
        private BansheeComponent bansheeComponent;
        private Transform meleePivot;
        private AimAnimator aimAnimator;
        /// <summary>
        /// Lets the swing 2 wisp fire at most once per state, even though its time check stays true
        /// on every later tick.
        /// </summary>
        private bool hasFiredWisp = false;
        public override void OnEnter()
        {
            originalLayer = this.gameObject.layer;
            // Everything through the muzzle choice is set before base.OnEnter, so the values are
            // already in place when the base state starts the swing.
            this.hitboxGroupName = this.swingIndex == 2 ? "MeleeDashHitbox" : "MeleeHitbox";
            if (this.swingIndex == 2)
            {
                this.yVelocityCurve = new AnimationCurve();
                this.yVelocityCurve.AddKey(0, 0);
                this.yVelocityCurve.AddKey(0.4f, 0.5f);
                this.yVelocityCurve.AddKey(0.5f, 40f);
                this.yVelocityCurve.AddKey(1f, 10f);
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
            // Recoil shrinks as attack speed grows: at attackSpeedStat 2 it is 1, and at 1 it is
            // 2.
            this.attackRecoil = (2f / this.attackSpeedStat);
            this.hitHopVelocity = 8f;

            this.swingSoundString = this.swingIndex == 2 ? "Play_merc_shift_slice" : "Play_banshee_primary_swing";
            this.hitSoundString = "";
            this.playbackRateParam = "Slash.playbackRate";
            // Swing 2 has no swing effect prefab, so PlaySwingEffect only plays its sound.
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

            // Thrusters come on at entry for the dash, and FixedUpdate turns them back on if they
            // are off after the hit fires.
            if (this.swingIndex == 2)
            {
                this.bansheeComponent.EnableThrusters();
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

            // Dash movement and the wisp run only for swing 2, and only after the base state
            // reports that the attack has fired.
            if (this.swingIndex == 2 && this.hasFired)
            {
                if (!this.bansheeComponent.GetThrustersEnabled())
                {
                    this.bansheeComponent.EnableThrusters();
                }

                if (!this.inHitPause)
                {
                    if (base.characterMotor && base.characterDirection)
                    {
                        // Maps time after the attack start onto 0..1. With duration 1.1 and start
                        // 0.2, a fixedAge of 0.22 gives 0, 0.66 gives 0.5 and 1.1 gives 1.
                        float attackProgress = (base.fixedAge - this.duration * this.attackStartPercentTime) / (this.duration - this.duration * this.attackStartPercentTime);
                        aimAnimator.enableAimWeight = true;
                        this.aimAnimator.animatorComponent.SetFloat("aimWeight", this.aimVelocityCurve.Evaluate(attackProgress));
                        // Forward speed falls linearly from 7 times moveSpeedStat to 0, so at
                        // progress 0.5 it is 3.5 times. Mathf.Lerp clamps the progress, so values
                        // outside 0..1 use the end values.
                        Vector3 velocity = base.characterDirection.forward * this.moveSpeedStat * Mathf.Lerp(SlashCombo.speedCoefficient, 0f, attackProgress);
                        // The vertical part is replaced outright rather than added, so gravity and
                        // earlier velocity do not carry over while the dash runs.
                        velocity.y = this.yVelocityCurve.Evaluate(attackProgress);
                        base.characterMotor.velocity = velocity;
                    }
                }

                // With attackEndPercentTime at 0.8 for swing 2, this point is reached at 80% of
                // the duration.
                if (this.stopwatch >= this.duration * this.attackEndPercentTime && !this.hasFiredWisp)
                {
                    // Set before the server check, so clients also mark the wisp as handled and
                    // never try again.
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

                        // The orb is queued, and FireWisp played, only when a target is found
                        // within the configured tracking distance; otherwise nothing is launched.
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
                // Upward aim passes through unchanged while downward aim is halved: a y of 0.4
                // stays 0.4, and a y of -0.6 becomes -0.3.
                direction.y = Mathf.Max(direction.y, direction.y * 0.5f);
                this.meleePivot.rotation = Util.QuaternionSafeLookRotation(direction);
            }
            base.FireAttack();
        }

        protected override void PlaySwingEffect()
        {
            Util.PlaySound(this.swingSoundString, this.gameObject);

            // The spawned effect is parented to the muzzle and kept, so OnExit can destroy it.
            if (this.swingEffectPrefab)
            {
                Transform transform = this.FindModelChild(this.muzzleString);
                if (transform)
                {
                    this.swingEffectInstance = Object.Instantiate<GameObject>(this.swingEffectPrefab, transform);
                }
            }
        }

        protected override void PlayAttackAnimation()
        {
            switch (this.swingIndex)
            {
                case 0:
                    base.PlayCrossfade("Gesture, Override", "Swing1", this.playbackRateParam, this.duration, this.duration * 0.15f);
                    // When the character is standing still on the ground, the full-body layer
                    // plays the same swing too; when moving or airborne, only the gesture layer
                    // does.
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
                    base.PlayAnimation("FullBody, Override", "Swing3", this.playbackRateParam, this.duration, this.duration * 0.2f);
                    // Swing 2 moves the body onto its team's fake layer, and the motor must
                    // rebuild its collidable layers before its collision checks use the change.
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

            // Only swing 2 changes the layer, so the restore and rebuild happen only when the
            // layer actually differs.
            if (this.gameObject.layer != originalLayer)
            {
                this.gameObject.layer = originalLayer;
                this.characterMotor.Motor.RebuildCollidableLayers();
            }

            if (this.swingIndex == 2)
            {
                aimAnimator.enableAimWeight = false;
                // Aim weighting is switched back off and the weight set to 1 after the dash drove
                // it from its curve.
                this.aimAnimator.animatorComponent.SetFloat("aimWeight", 1f);

                EntityStateMachine machine = EntityStateMachine.FindByCustomName(this.gameObject, "Umbrella");
                // Thrusters stay on when the Umbrella state machine is in UmbrellaOn, and they are
                // also left as they are if no machine named Umbrella exists.
                if(machine && machine.state.GetType() != typeof(UmbrellaOn))
                {
                    this.bansheeComponent.DisableThrusters();
                }
            }
        }
    }
}
