/*
 * Runs a short dash skill state that launches the body along a direction built from movement input
 * pitched by the aim angle, falling back to the raw aim direction when there is no movement input.
 * On entry it makes the body invincible on the server, moves it onto a fake team collision layer,
 * switches the primary skill to the orb skill and turns the thrusters on. Midway through the dash,
 * or on exit if that point was never reached, the server makes a single attempt to launch a homing
 * orb at a nearby target. OnExit undoes each entry change in reverse.
 */
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using EntityStates;
using EntityStates.VagrantMonster;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class Thruster : BaseSkillState
    {
        public GameObject dashPrefab = BansheeAssets.thrusterEffect;
        public GameObject blinkPrefab = BansheeAssets.smallThrusterEffect;
        public static string beginSoundString = "Play_mage_R_lightningBlast";
        public float duration = 0.3f;
        protected float speedCoefficient = 4f;
        protected Transform modelTransform;
        protected CameraTargetParams.AimRequest request;
        protected Vector3 thrustVector;
        public string animationLayer = "FullBody, Override";
        public string animString = "Dash";
        protected CharacterModel characterModel;
        protected HurtBoxGroup hurtboxGroup;
        protected Animator animator;
        private int originalLayer;
        private bool hasFired = false;

        public override void OnEnter()
        {
            base.OnEnter();
            characterBody.SetAimTimer(duration);
            Util.PlaySound(beginSoundString, gameObject);
            modelTransform = GetModelTransform();
            if (modelTransform)
            {
                characterModel = modelTransform.GetComponent<CharacterModel>();
                hurtboxGroup = modelTransform.GetComponent<HurtBoxGroup>();
                animator = modelTransform.GetComponent<Animator>();
            }
            if (cameraTargetParams)
            {
                request = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
            }
            // A zero result means no movement input, because normalizing a zero move vector gives
            // zero. In that case the dash follows the aim direction instead.
            thrustVector = GetBlinkVector();
            if (thrustVector == Vector3.zero)
            {
                thrustVector = inputBank.aimDirection;
            }
            CreateBlinkEffect(characterBody.corePosition, true);

            originalLayer = gameObject.layer;
            // The body is moved onto the team's fake layer and the motor's collidable layers are
            // rebuilt so the change applies to collision. originalLayer keeps the old value so
            // OnExit can restore it.
            gameObject.layer = LayerIndex.GetAppropriateFakeLayerForTeam(teamComponent.teamIndex).intVal;
            characterMotor.Motor.RebuildCollidableLayers();
            characterMotor.Motor.ForceUnground();
            // Clearing the velocity makes the dash speed the same no matter how the body was
            // moving before.
            characterMotor.velocity = Vector3.zero;
           
            if (NetworkServer.active)
            {
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            }

            // Contextual priority lets the orb skill replace the primary for the whole dash.
            // OnExit removes it with the same source and priority.
            characterBody.skillLocator.primary.SetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);

            this.GetComponent<BansheeComponent>().EnableThrusters();

            characterMotor.velocity.y = 0f;
            // The speed is the move speed stat times 4, so a move speed of 7 gives 28 along the
            // thrust vector.
            characterMotor.velocity += thrustVector * (moveSpeedStat * speedCoefficient);
        }

        /// <summary>
        /// Builds the dash direction by tilting the move input up or down by the aim pitch. The
        /// rotation axis is perpendicular to the flat aim direction, and the angle is negated when
        /// aiming below the horizon. For example, aiming 30° up while holding forward tilts the
        /// dash 30° upward.
        /// </summary>
        protected virtual Vector3 GetBlinkVector()
        {
            Vector3 horizontalAimDirection = inputBank.aimDirection;
            horizontalAimDirection.y = 0f;
            Vector3 rotationAxis = -Vector3.Cross(Vector3.up, horizontalAimDirection);
            float angle = Vector3.Angle(inputBank.aimDirection, horizontalAimDirection);
            if (inputBank.aimDirection.y < 0f)
            {
                angle = -angle;
            }
            return Vector3.Normalize(Quaternion.AngleAxis(angle, rotationAxis) * inputBank.moveVector);
        }

        /// <summary>
        /// With first set to true, only the small effect at scale 0.15 is spawned. The exit call
        /// also spawns the large dash effect at scale 3 with the same rotation and origin. Neither
        /// effect is spawned when blinkPrefab is unset.
        /// </summary>
        protected void CreateBlinkEffect(Vector3 origin, bool first)
        {
            if (blinkPrefab)
            {
                EffectData effectData = new EffectData();
                effectData.rotation = Util.QuaternionSafeLookRotation(thrustVector);
                effectData.origin = origin;
                effectData.scale = 0.15f;
                EffectManager.SpawnEffect(blinkPrefab, effectData, transmit: true);

                effectData.scale = 3f;
                if (!first) { EffectManager.SpawnEffect(dashPrefab, effectData, transmit: true); }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            
            // With the 0.3 s duration, the orb fires once fixedAge reaches 0.15 s. hasFired is set
            // only on the server, so on clients this check passes every tick and FireOrb does
            // nothing there.
            if (fixedAge >= duration / 2 && !hasFired)
            {
                FireOrb();
            }
            // Only the authority ends the state. It returns to main after the full duration.
            if (base.isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// Server only. Orb damage is body damage times the configured wisp coefficient.
        /// </summary>
        protected void FireOrb()
        {
            if (NetworkServer.active)
            {
                BansheeOrb orb = new BansheeOrb()
                {
                    origin = FindModelChild("WispMuzzle").position,
                    damageValue = characterBody.damage * BansheeConfig.wispDamageCoefficient.Value,
                    teamIndex = characterBody.teamComponent.teamIndex,
                    attacker = gameObject,
                    damageColorIndex = DamageColorIndex.Item,
                    scale = 1f,
                    effectType = DevilOrb.EffectType.Wisp,
                    damageSource = DamageSource.Utility,
                    procCoefficient = 1f,
                };
                // Assigns and tests the target in one step. The crit roll, animation and orb
                // launch happen only when a target lies within the configured tracking distance.
                if (orb.target = orb.PickNextTarget(orb.origin, BansheeConfig.wispTrackingDistance.Value))
                {
                    orb.isCrit = Util.CheckRoll(characterBody.crit, characterBody.master);
                    PlayAnimation("Umbrella, Additive", "FireWisp", "Umbrella.playbackRate", duration / 2);
                    OrbManager.instance.AddOrb(orb);
                }
                // The flag is set even when no target was found, so the server tries at most once
                // per dash.
                hasFired = true;
            }
        }

        public override void OnExit()
        {
            // The thrusters stay on when the Umbrella state machine exists and is in its hover
            // state, so an ongoing hover keeps them running. Without that state machine, this
            // block is skipped.
            if (EntityStateMachine.FindByCustomName(gameObject, "Umbrella") && EntityStateMachine.FindByCustomName(gameObject, "Umbrella").state.GetType() != typeof(UmbrellaOn))
            {
                this.GetComponent<BansheeComponent>().DisableThrusters();
            }
            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
            }
            gameObject.layer = originalLayer;
            characterMotor.Motor.RebuildCollidableLayers();

            // Gives a dash that ended before its midpoint, for example by being interrupted, its
            // single orb attempt.
            if (!hasFired)
			{
                FireOrb();
			}
            // While the state machine is being destroyed, the exit effect, camera request release
            // and override removal are all skipped.
            if (!outer.destroying)
            {
                CreateBlinkEffect(base.characterBody.corePosition, false);
                if (cameraTargetParams)
                {
                    request.Dispose();
                }
                characterBody.skillLocator.primary.UnsetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }
            base.OnExit();
        }

        /// <summary>
        /// Only interrupts of Pain priority or higher can cut the dash short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }

        /// <summary>
        /// Writes the thrust direction after the base data. OnDeserialize must read it back in the
        /// same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(thrustVector);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            thrustVector = reader.ReadVector3();
        }
    }
}
