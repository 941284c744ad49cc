/*
 * A SkillDef that works only in the air and runs its own one-shot cooldown. Executing clears
 * hasRanCooldown, and OnFixedUpdate then advances the slot's recharge stopwatch until it reaches
 * the final recharge interval, which sets the flag again. OnFixedUpdate replaces the base version,
 * so it also does the sprint cancelling and forced sprinting itself.
 */
using RoR2;
using RoR2.Skills;
using JetBrains.Annotations;
using BansheeMod.Modules;
using BansheeMod.BansheeCharacter.Components;

namespace BansheeMod.BansheeCharacter.Components {
    public class DivebombSkillDef : SkillDef {
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot) {
            return new InstanceData
            {
                characterMotor = skillSlot.characterBody.characterMotor,
                hasRanCooldown = true
            };
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            ((InstanceData)skillSlot.skillInstanceData).hasRanCooldown = false;
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot) {
            CharacterMotor characterMotor = ((InstanceData)skillSlot.skillInstanceData).characterMotor;
            return !characterMotor.isGrounded && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot) {
            CharacterMotor characterMotor = ((InstanceData)skillSlot.skillInstanceData).characterMotor;
            // Readiness needs the custom cooldown finished as well as being airborne; CanExecute
            // checks only the airborne state and the base rules.
            return base.IsReady(skillSlot) && !characterMotor.isGrounded && ((InstanceData)skillSlot.skillInstanceData).hasRanCooldown;
        }

        public override void OnFixedUpdate([NotNull] GenericSkill skillSlot, float deltaTime)
        {
            if (!((InstanceData)skillSlot.skillInstanceData).hasRanCooldown)
            {
                // rechargeStock is 1 while the cooldown runs and 0 once it has finished.
                rechargeStock = 1;
                // With beginSkillCooldownOnSkillEnd set, the stopwatch pauses while the activation
                // state is running.
                if (!beginSkillCooldownOnSkillEnd || skillSlot.stateMachine.state.GetType() != activationState.stateType)
                {
                    skillSlot.rechargeStopwatch += deltaTime;
                }
                if (skillSlot.skillDef != null && skillSlot.skillDef.attackSpeedBuffsRestockSpeed)
                {
                    // Recalculated every step so attack-speed changes affect the interval right
                    // away.
                    skillSlot.RecalculateFinalRechargeInterval();
                }
                // For example, a 5-second interval at 0.02-second steps finishes after 250 steps,
                // which then clears the temporary penalty and the stopwatch.
                if (skillSlot.rechargeStopwatch >= skillSlot.finalRechargeInterval)
                {
                    skillSlot.temporaryCooldownPenalty = 0f;
                    ((InstanceData)skillSlot.skillInstanceData).hasRanCooldown = true;
                    skillSlot.rechargeStopwatch = 0f;
                }
            }
            else
            {
                rechargeStock = 0;
            }
            // Sprint handling applies only while the slot's state machine is in this skill's
            // activation state.
            if ((canceledFromSprinting && skillSlot.characterBody.isSprinting || forceSprintDuringState) && skillSlot.stateMachine.state.GetType() == activationState.stateType)
            {
                if (canceledFromSprinting && skillSlot.characterBody.isSprinting)
                {
                    skillSlot.stateMachine.SetNextStateToMain();
                }
                if (forceSprintDuringState)
                {
                    skillSlot.characterBody.isSprinting = true;
                }
            }
        }


        protected class InstanceData : BaseSkillInstanceData {
            public CharacterMotor characterMotor;
            public bool hasRanCooldown;
        }
    }
}
