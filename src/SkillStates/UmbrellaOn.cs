/*
 * Runs a hover state that slows falling. While the body moves downward on the authority, it turns
 * the thrusters on once and eases vertical speed toward a small sink rate. While the state is
 * active, it enables the tracker and sets the glide animation flag, and it lends the primary slot
 * to the orb skill whenever the config allows this and the tracker has a target. OnExit removes
 * any override still held and, unless the machine is being destroyed, clears the glide flag and
 * disables the tracker.
 */
using BansheeMod.BansheeCharacter.Components;
using EntityStates;
using RoR2;
using UnityEngine;
using BansheeMod.BansheeCharacter.Content;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class UmbrellaOn : BaseState
    {
        public static float hoverVelocity = -1f;
        /// <summary>
        /// A static initializer reads the config once, when the type is first used. Later config
        /// changes do not affect this value.
        /// </summary>
        public static float hoverAcceleration = BansheeConfig.hoverAcceleration.Value;
        
        private bool hasEnabledThrusters = false;

        private BansheeTracker tracker;
		private bool hasPrimaryOverride;
        
		public override void Reset()
        {
			base.Reset();
		}

        public override void OnEnter()
        {
            base.OnEnter();
            tracker = GetComponent<BansheeTracker>();
            tracker.enabled = true;
            UpdatePrimaryOverride();
            GetModelAnimator().SetBool("isGliding", true);
        }

        /// <summary>
        /// Compares the wanted state with hasPrimaryOverride so that Set and Unset are called only
        /// when the state changes. This keeps them balanced across ticks.
        /// </summary>
        private void UpdatePrimaryOverride()
        {
			bool shouldOverride = BansheeConfig.allowUnrestrictedHoverCanceling.Value && tracker.GetTrackingTarget();
			if (shouldOverride != hasPrimaryOverride)
			{
				if (shouldOverride)
				{
					characterBody.skillLocator.primary.SetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
				}
				else
				{
					characterBody.skillLocator.primary.UnsetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
				}
				hasPrimaryOverride = shouldOverride;
			}
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();

			UpdatePrimaryOverride();

            // Rising or level movement is left alone. Only falling is slowed.
            if (base.isAuthority && base.characterMotor.velocity.y < 0)
            {
                if (!this.hasEnabledThrusters)
                {
                    this.GetComponent<BansheeComponent>().EnableThrusters();
                    this.hasEnabledThrusters = true;
                }

                float verticalSpeed = base.characterMotor.velocity.y;
                // Moves the fall speed toward -1 by at most hoverAcceleration × delta time per
                // tick. For example, with an acceleration of 30 and a 0.02 s step, -20 becomes
                // -19.4, and the speed then settles at -1.
                verticalSpeed = Mathf.MoveTowards(verticalSpeed, hoverVelocity, hoverAcceleration * GetDeltaTime());
                base.characterMotor.velocity = new Vector3(base.characterMotor.velocity.x, verticalSpeed, base.characterMotor.velocity.z);
            }
        }

        public override void OnExit()
        {
			base.OnExit();
			// The held override is removed even during destruction, so the primary slot is never
			// left replaced.
			if (hasPrimaryOverride)
			{
				characterBody.skillLocator.primary.UnsetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
				hasPrimaryOverride = false;
			}
			if (!outer.destroying)
            {
                GetModelAnimator().SetBool("isGliding", false);
                tracker.enabled = false;
            }
        }
        
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
