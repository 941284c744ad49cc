/*
 * Extends the generic main state with a hover toggle and its own jump handling. On the authority,
 * ProcessJump first updates jumpButtonState from jump input, then uses it to switch the Umbrella
 * state machine between UmbrellaOn and Idle. While hovering with a tracked target, it puts a
 * contextual FireOrb override on the primary skill and removes it when that condition ends. It
 * then applies the jump itself, with boosts for extra jumps and sprint jumps. OnExit resets the
 * umbrella and removes the override so neither outlives the state.
 */
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class MainState : GenericCharacterMain
    {
        private EntityStateMachine umbrellaStateMachine;

        private EntityStateMachine weaponStateMachine;

        private BansheeTracker tracker;

        /// <summary>
        /// True while hover is wanted; ProcessJump recomputes it each call and reads it to drive
        /// the umbrella state.
        /// </summary>
        public bool jumpButtonState = false;

        /// <summary>
        /// True only on the frame the jump hold first crosses 0.5 s.
        /// </summary>
        private bool heldPress = false;

        private float oldJumpHeldTime;
        private float jumpButtonHeldTime;

        /// <summary>
        /// Filled by FindLocalUser from the local user whose cached body is this body; stays null
        /// when none matches.
        /// </summary>
        public LocalUser localUser;
        public override void OnEnter()
        {
            base.OnEnter();

            FindLocalUser();

            umbrellaStateMachine = EntityStateMachine.FindByCustomName(gameObject, "Umbrella");
            weaponStateMachine = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            tracker = GetComponent<BansheeTracker>();
        }
        private void FindLocalUser()
        {
            if (localUser == null)
            {
                if (base.characterBody)
                {
                    foreach (var user in LocalUserManager.readOnlyLocalUsersList)
                    {
                        if (user.cachedBody == this.characterBody)
                        {
                            localUser = user;
                            break;
                        }
                    }
                }
            }
        }
        public override void ProcessJump()
        {
            if (!this.hasCharacterMotor || !this.hasInputBank || !base.isAuthority)
            {
                return;
            }

            // Reads the toggle setting from the first local player's profile. If that player or
            // its local user is missing, the chain yields null and toggle mode is used.
            if (NetworkUser.readOnlyLocalPlayersList[0]?.localUser?.userProfile.toggleArtificerHover ?? true)
            {
                if (this.inputBank.jump.down) //if you are holding jump
                {
                    this.oldJumpHeldTime = this.jumpButtonHeldTime;
                    this.jumpButtonHeldTime += Time.deltaTime;
                    // Example: hold times 0.48 then 0.51 make this true for that frame only; the
                    // next frame starts from 0.51, so it goes false and one hold toggles once.
                    this.heldPress = this.oldJumpHeldTime < 0.5f && this.jumpButtonHeldTime >= 0.5f;
                }
                else
                {
                    this.oldJumpHeldTime = 0f;
                    this.jumpButtonHeldTime = 0f;
                    this.heldPress = false;
                }

                if (!this.characterMotor.isGrounded)
                {
                    // With every jump used, a tap toggles hover; with jumps left, a tap is a jump
                    // and only a 0.5 s hold toggles. Landing turns hover off.
                    if (this.characterMotor.jumpCount == characterBody.maxJumpCount) //last jump
                    {
                        if (this.inputBank.jump.justPressed)
                        {
                            this.jumpButtonState = !this.jumpButtonState;
                        }
                    }
                    else
                    {
                        if (this.heldPress)
                        {
                            this.jumpButtonState = !this.jumpButtonState;
                        }
                    }
                }
                else
                {
                    this.jumpButtonState = false;
                }
            }

            else
            {
                // With the toggle setting off, hover lasts exactly while jump is held.
                this.jumpButtonState = this.inputBank.jump.down;
            }
                  
            bool hover = this.jumpButtonState && !this.characterMotor.isGrounded;
            // Hover cancel needs hovering plus a tracked target.
            bool hoverCancel = hover && tracker.GetTrackingTarget();
            bool inUmbrellaState = this.umbrellaStateMachine.state.GetType() == typeof(UmbrellaOn);

            if (hover && !inUmbrellaState)
            {
                umbrellaStateMachine.SetNextState(new UmbrellaOn());
            }
            // The FireOrb override goes on only when the primary has no other override,
            // unrestricted canceling is off, and the Weapon machine is not already running the
            // primary's own activation state.
            if (hoverCancel && characterBody.skillLocator.primary.skillOverrides.Length == 0 && !BansheeConfig.allowUnrestrictedHoverCanceling.Value && weaponStateMachine.state.GetType() != weaponStateMachine.state.skillLocator.primary.skillDef.activationState.stateType)
            {
                base.characterBody.skillLocator.primary.SetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }
            if (!hover && inUmbrellaState)
            {
                umbrellaStateMachine.SetNextState(new EntityStates.Idle());
                GetComponent<BansheeComponent>().DisableThrusters();
            }
            // Removes the contextual override once hover cancel ends, or whenever unrestricted
            // canceling is on, a setting under which the branch above never adds it.
            if ((!hoverCancel || BansheeConfig.allowUnrestrictedHoverCanceling.Value) && base.characterBody.skillLocator.primary.HasSkillOverrideOfPriority(GenericSkill.SkillOverridePriority.Contextual))
            {
                base.characterBody.skillLocator.primary.UnsetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            }

            // The jump itself is handled here in full, and skipped while frozen or without an
            // inventory.
            if (base.characterBody && base.characterBody.inventory && this.hasCharacterMotor && !base.healthComponent.isInFrozenState)
            {
                bool isExtraJump = false;
                bool isSprintJump = false;
                if (this.jumpInputReceived && base.characterBody && this.characterMotor.jumpCount < this.characterBody.maxJumpCount)
                {
                    int jumpBoostItemCount = this.characterBody.inventory.GetItemCountEffective(RoR2Content.Items.JumpBoost);
                    float horizontalBonus = 1f;
                    float verticalBonus = 1f;
                    // Jumps at or past baseJumpCount are extra jumps, with 1.5× horizontal and
                    // vertical speed and a feather effect; the sprint-jump boost applies only to
                    // base jumps.
                    if (this.characterMotor.jumpCount >= this.characterBody.baseJumpCount)
                    {
                        isExtraJump = true;
                        horizontalBonus = 1.5f;
                        verticalBonus = 1.5f;
                    }
                    else if (jumpBoostItemCount > 0 && this.characterBody.isSprinting)
                    {
                        float airAcceleration = this.characterBody.acceleration * this.characterMotor.airControl;
                        if (this.characterBody.moveSpeed > 0f && airAcceleration > 0f)
                        {
                            isSprintJump = true;
                            // The sprint-jump boost scales horizontal speed. Example: 1 item,
                            // airAcceleration = 10 and move speed 7 give scaledBoostSpeed = 1 and
                            // scaledMoveSpeed = 0.7, so horizontalBonus = 1.7 / 0.7 ≈ 2.43.
                            float scaledBoostSpeed = Mathf.Sqrt(10f * jumpBoostItemCount / airAcceleration);
                            float scaledMoveSpeed = this.characterBody.moveSpeed / airAcceleration;
                            horizontalBonus = (scaledBoostSpeed + scaledMoveSpeed) / scaledMoveSpeed;
                        }
                    }

                    GenericCharacterMain.ApplyJumpVelocity(this.characterMotor, this.characterBody, horizontalBonus, verticalBonus);
                    if (this.hasModelAnimator)
                    {
                        int layerIndex = base.modelAnimator.GetLayerIndex("Body");
                        if (layerIndex >= 0)
                        {
                            base.modelAnimator.CrossFadeInFixedTime("Jump", this.smoothingParameters.intoJumpTransitionTime, layerIndex);
                        }
                    }

                    if (isExtraJump)
                    {
                        EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/FeatherEffect"), new EffectData
                        {
                            origin = base.characterBody.footPosition
                        }, transmit: true);
                    }
                    else if (this.characterMotor.jumpCount > 0)
                    {
                        EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact"), new EffectData
                        {
                            origin = base.characterBody.footPosition,
                            scale = base.characterBody.radius
                        }, transmit: true);
                    }

                    if (isSprintJump)
                    {
                        EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/BoostJumpEffect"), new EffectData
                        {
                            origin = base.characterBody.footPosition,
                            rotation = Util.QuaternionSafeLookRotation(base.characterMotor.velocity)
                        }, transmit: true);
                    }

                    // Counting the jump here lets the maxJumpCount check limit later jumps.
                    this.characterMotor.jumpCount++;
                    base.characterBody.TriggerJumpEventGlobally();
                }
            }

        }
        /// <summary>
        /// The reset runs only on the authority and only when both state machines were found.
        /// </summary>
        public override void OnExit()
        {
            if (base.isAuthority && umbrellaStateMachine && weaponStateMachine)
            {
                umbrellaStateMachine.SetNextState(new EntityStates.Idle());
                if (base.characterBody.skillLocator.primary.HasSkillOverrideOfPriority(GenericSkill.SkillOverridePriority.Contextual))
                {
                    base.characterBody.skillLocator.primary.UnsetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
                }
            }
            base.OnExit();
        }
    }
}
