/*
 * Charges a thruster boost for a fixed time and then launches the character. During the charge,
 * vertical velocity is held at zero and a charge effect sized to the charge time is shown. The
 * thrust direction is re-aimed each tick from move input tilted by the aim pitch, falling back to
 * the aim direction when there is no input. When the charge time passes, the state spawns dash
 * effects, adds a large velocity along the thrust and sends up to four wisp orbs on the server,
 * and the authority returns the machine to its main state. OnExit clears the effect, the armor
 * buff and the charge thrusters and keeps a fifth of the velocity.
 */
using BansheeMod.Modules.BaseStates;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using EntityStates;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;
using RoR2.Orbs;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class SuperThruster : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Set from baseDuration on entry with no attack speed scaling. It is both the charge time
        /// and the length given to the charge effect.
        /// </summary>
        public float duration;
        private Vector3 thrustVector;
        private bool hasReleased;
        private BansheeComponent bansheeComponent;
        private GameObject chargeEffectInstance;
        public GameObject dashPrefab = BansheeAssets.thrusterEffect;
        public GameObject blinkPrefab = BansheeAssets.smallThrusterEffect;
        public float baseDuration = 0.8f;
        /// <summary>
        /// Multiplied with moveSpeedStat for the launch: at a move speed of 7, the added velocity
        /// is 175 along the thrust direction.
        /// </summary>
        protected float speedCoefficient = 25f;

        public override void OnEnter()
        {
            base.OnEnter();

            this.duration = this.baseDuration;
            this.bansheeComponent = this.GetComponent<BansheeComponent>();
            this.bansheeComponent.SetChargeThrustersEnabled(true);
            this.CreateChargeEffect();

            this.thrustVector = this.GetBlinkVector();
            if (this.thrustVector == Vector3.zero)
            {
                this.thrustVector = base.inputBank.aimDirection;
            }
            this.characterMotor.disableAirControlUntilCollision = false;

            base.characterMotor.velocity = Vector3.zero;

            if (NetworkServer.active)
            {
                // The buff is added only on the server and removed only there in OnExit, so each
                // entry is paired with one removal.
                base.characterBody.AddBuff(RoR2Content.Buffs.SmallArmorBoost);
            }
            base.PlayCrossfade("FullBody, Override", "Dash", "Dash.playbackRate", this.duration * 1.8f, this.duration * 0.05f);
            Util.PlaySound("Play_imp_overlord_attack2_tell", base.gameObject);
        }

        private void CreateChargeEffect()
        {
            Transform muzzleTransform = this.FindModelChild("ThrusterModel");
            if (!muzzleTransform)
            {
                Log.Error("Cannot attach Banshee's charge effect: ThrusterModel is missing.");
                return;
            }

            this.chargeEffectInstance = UnityEngine.Object.Instantiate<GameObject>(BansheeAssets.thrusterChargeEffect, muzzleTransform.position, muzzleTransform.rotation);
            // Parented with its world pose kept, so it follows the thruster model from where it
            // spawned.
            this.chargeEffectInstance.transform.SetParent(muzzleTransform, true);
            this.bansheeComponent.SetChargeEffectTransform(this.chargeEffectInstance.transform);

            ScaleParticleSystemDuration scaleDuration = this.chargeEffectInstance.GetComponent<ScaleParticleSystemDuration>();
            // Particle and light durations are set to the charge time, and the lights stop
            // looping, so the effect plays once across the charge.
            scaleDuration.newDuration = this.duration;

            LightIntensityCurve[] lightCurves = this.chargeEffectInstance.GetComponentsInChildren<LightIntensityCurve>(true);
            for (int i = 0; i < lightCurves.Length; i++)
            {
                lightCurves[i].timeMax = this.duration;
                lightCurves[i].loop = false;
            }
        }

        private void DestroyChargeEffect()
        {
            if (this.bansheeComponent)
            {
                this.bansheeComponent.SetChargeEffectTransform(null);
            }
            if (this.chargeEffectInstance)
            {
                this.chargeEffectInstance.SetActive(false);
                Destroy(this.chargeEffectInstance);
            }
            this.chargeEffectInstance = null;
        }

        protected virtual Vector3 GetBlinkVector()
        {
            Vector3 horizontalAimDirection = base.inputBank.aimDirection;
            horizontalAimDirection.y = 0f;
            // The axis lies horizontally, perpendicular to the flattened aim. Rotating about it
            // pitches a vector up or down by the aim's angle from horizontal.
            Vector3 rotationAxis = -Vector3.Cross(Vector3.up, horizontalAimDirection);
            float angle = Vector3.Angle(base.inputBank.aimDirection, horizontalAimDirection);
            // Vector3.Angle is never negative, so downward aim is given a negative angle to tilt
            // the vector the other way.
            if (base.inputBank.aimDirection.y < 0f)
            {
                angle = -angle;
            }
            // Forward input while aiming 30 degrees up becomes a unit vector pitched 30 degrees
            // up. With no move input the result is zero, which both callers replace with the aim
            // direction.
            return Vector3.Normalize(Quaternion.AngleAxis(angle, rotationAxis) * base.inputBank.moveVector);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if(!this.hasReleased)
            {
                // Holding vertical velocity at zero keeps the character hovering for the whole
                // charge.
                base.characterMotor.velocity.y = 0;

                this.thrustVector = this.GetBlinkVector();
                if (this.thrustVector == Vector3.zero)
                {
                    this.thrustVector = base.inputBank.aimDirection;
                }

                // hasReleased makes this block run once; after it, the thrust direction is no
                // longer updated.
                if (base.fixedAge >= this.duration)
                {
                    this.DestroyChargeEffect();

                    Util.PlaySound("Play_voidDevastator_m2_shoot", base.gameObject);

                    this.hasReleased = true;

                    EffectData effectData = new EffectData
                    {
                        origin = base.characterBody.corePosition,
                        rotation = Util.QuaternionSafeLookRotation(this.thrustVector),
                        scale = 3f
                    };
                    EffectManager.SpawnEffect(this.dashPrefab, effectData, false);
                    EffectManager.SpawnEffect(this.blinkPrefab, effectData, false);

                    base.characterMotor.velocity.y = 0f;
                    // Vertical speed is cleared first, and the launch is then added on top of
                    // whatever horizontal velocity remains.
                    base.characterMotor.velocity += this.thrustVector * (this.moveSpeedStat * this.speedCoefficient);
                    base.characterDirection.forward = this.thrustVector;
                    base.characterBody.isSprinting = true;

                    this.Fire();
                }
            }

            // Only the authority ends the state, on the same tick as the release.
            if (base.isAuthority && this.hasReleased)
            {
                this.outer.SetNextStateToMain();
            }
        }

        protected void Fire()
        {
            if (NetworkServer.active)
            {
                // Each of the four wisps gets its own random offset of 0 to 5 on every axis, never
                // negative, and picks its own target, so anywhere from zero to four are launched.
                for (int i = 0; i < 4; i++)
                {
                    BansheeOrb wisp = new BansheeOrb()
                    {
                        origin = this.FindModelChild("WispMuzzle").position + new Vector3(Random.Range(0f, 5f), Random.Range(0f, 5f), Random.Range(0f, 5f)),
                        damageValue = this.characterBody.damage * BansheeConfig.wispDamageCoefficient.Value,
                        teamIndex = this.characterBody.teamComponent.teamIndex,
                        attacker = this.gameObject,

                        damageColorIndex = DamageColorIndex.Item,
                        scale = 1f,
                        effectType = DevilOrb.EffectType.Wisp,
                        procCoefficient = 1f
                    };
                    wisp.damageSource = DamageSource.Utility;

                    if (wisp.target = wisp.PickNextTarget(wisp.origin, BansheeConfig.wispTrackingDistance.Value))
                    {
                        wisp.isCrit = Util.CheckRoll(this.characterBody.crit, this.characterBody.master);

                        // Replayed for each wisp that finds a target.
                        this.PlayAnimation("Umbrella, Additive", "FireWisp", "Umbrella.playbackRate", this.duration / 2f, 0f);

                        OrbManager.instance.AddOrb(wisp);
                    }
                }
            }
        }

        public override void OnExit()
        {
            this.DestroyChargeEffect();

            if (NetworkServer.active)
            {
                base.characterBody.RemoveBuff(RoR2Content.Buffs.SmallArmorBoost);
            }
            // Whatever velocity is present on exit is cut to a fifth; for example, 100 becomes 20.
            base.characterMotor.velocity *= 0.2f;

            this.bansheeComponent.SetChargeThrustersEnabled(false);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;
        }
    }
}
