// Stand-in for the game's state machines and skills (RoR2.EntityStateMachine, GenericSkill,
// SkillLocator, RoR2.Skills): stocks, recharge, overrides by priority, activation of a state on a
// named machine with interrupt priorities, steps. Written from this plug-in's callers; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        [NonSerialized] public EntityState state, nextState;
        [NonSerialized] public bool destroying;

        private void Awake() => state = new Uninitialized { outer = this };
        private void Start() { if (state is Uninitialized) SetState(EntityStateCatalog.InstantiateState(initialStateType)); }

        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state.FixedUpdate();
        }
        private void Update() => state.Update();
        private void OnDestroy()
        {
            destroying = true;
            state.OnExit();
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state.OnExit();
            state = newState;
            state.OnEnter();
        }
        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }
        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));
        public bool HasPendingState() => nextState != null;
        public bool CanInterruptState(InterruptPriority priority) => (nextState ?? state).GetMinimumInterruptPriority() <= priority;
        public bool SetInterruptState(EntityState newNextState, InterruptPriority priority)
        {
            if (!CanInterruptState(priority)) return false;
            SetNextState(newNextState);
            return true;
        }
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill GetSkill(SkillSlot slot) => slot == SkillSlot.Primary ? primary : slot == SkillSlot.Secondary ? secondary : slot == SkillSlot.Utility ? utility : slot == SkillSlot.Special ? special : null;
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement }
        public struct SkillOverride { public object source; public SkillDef skillDef; public SkillOverridePriority priority; }

        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillOverride[] skillOverrides { get; private set; } = new SkillOverride[0];
        [NonSerialized] public SkillDef.BaseSkillInstanceData skillInstanceData;
        [NonSerialized] public int stock;
        [NonSerialized] public float rechargeStopwatch, temporaryCooldownPenalty, flatCooldownReduction;
        [NonSerialized] public float cooldownScale = 1f;
        public float finalRechargeInterval { get; private set; }

        /// <summary>
        /// In this stub the stock cap is only the def's baseMaxStock, whereas the game's
        /// GenericSkill also adds the bonus stocks the body grants. So any capacity that the game
        /// takes from items is missing here, and both restocking and recharge stop at the base
        /// count.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        private void Awake()
        {
            if (baseSkill == null && skillFamily != null) SetBaseSkill(skillFamily.defaultSkillDef);
        }

        /// <summary>Picks the slot's skill (a loadout choice); overrides still take precedence.</summary>
        public void SetBaseSkill(SkillDef newSkill)
        {
            baseSkill = newSkill;
            Refresh(true);
        }

        private void Refresh(bool restock)
        {
            SkillDef wanted = skillOverrides.Length > 0 ? skillOverrides.OrderByDescending(o => o.priority).First().skillDef : baseSkill;
            if (wanted == skillDef) return;
            skillDef?.OnUnassigned(this);
            skillDef = wanted;
            skillInstanceData = skillDef ? skillDef.OnAssigned(this) : null;
            RecalculateFinalRechargeInterval();
            if (skillDef && (restock || skillDef.fullRestockOnAssign)) stock = skillDef.fullRestockOnAssign ? maxStock : Mathf.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            if (skillOverrides.Any(o => o.source == source && o.skillDef == skill && o.priority == priority)) return;
            skillOverrides = skillOverrides.Append(new SkillOverride { source = source, skillDef = skill, priority = priority }).ToArray();
            Refresh(false);
        }
        public void UnsetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            skillOverrides = skillOverrides.Where(o => !(o.source == source && o.skillDef == skill && o.priority == priority)).ToArray();
            Refresh(false);
        }
        public bool HasSkillOverrideOfPriority(SkillOverridePriority priority) => skillOverrides.Any(o => o.priority == priority);

        private void FixedUpdate() { if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime); }

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            skillDef.OnExecute(this);
            return true;
        }

        public void RecalculateFinalRechargeInterval() =>
            finalRechargeInterval = skillDef ? Mathf.Min(skillDef.baseRechargeInterval, Mathf.Max(0.5f, skillDef.baseRechargeInterval * cooldownScale - flatCooldownReduction)) + temporaryCooldownPenalty : 0f;

        public void RemoveAllStocks() => stock = 0;

        /// <summary>Adds rechargeStock each time the stopwatch passes the interval, while below max stock.</summary>
        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            if (!skillDef.beginSkillCooldownOnSkillEnd || stateMachine == null || stateMachine.state.GetType() != skillDef.activationState.stateType)
                rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock = Mathf.Min(maxStock, stock + skillDef.rechargeStock);
            }
        }
    }
}

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
        }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants.Length > 0 ? variants[defaultVariantIndex].skillDef : null;
    }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public float baseRechargeInterval;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool resetCooldownTimerOnUse, fullRestockOnAssign = true, dontAllowPastMaxStocks, beginSkillCooldownOnSkillEnd,
            canceledFromSprinting, forceSprintDuringState, isCombatSkill, mustKeyPress, cancelSprintingOnActivation = true,
            attackSpeedBuffsRestockSpeed, autoHandleLuminousShot;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;
        public virtual void OnUnassigned(GenericSkill skillSlot) { }
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }
        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(activationState);
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }
        /// <summary>
        /// Unlike the game's SkillDef, this stub never reports the activation to the character body
        /// (CharacterBody.OnSkillActivated). Effects that the game triggers on skill use therefore
        /// do not happen here; only the state change, the sprint cancel, the stock cost and the
        /// stopwatch reset take place.
        /// </summary>
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse) skillSlot.rechargeStopwatch = 0f;
        }
        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && machine.state.GetType() == activationState.stateType && skillSlot.characterBody)
            {
                if (canceledFromSprinting && skillSlot.characterBody.isSprinting) machine.SetNextStateToMain();
                else if (forceSprintDuringState) skillSlot.characterBody.isSprinting = true;
            }
        }
    }

    /// <summary>Hands its step to the state and advances it on each use; the step resets after the grace time idle.</summary>
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; public float stepResetTimer; }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();
        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter) setter.SetStep(((InstanceData)skillSlot.skillInstanceData).step);
            return state;
        }
        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            var data = (InstanceData)skillSlot.skillInstanceData;
            data.step = (data.step + 1) % stepCount;
        }
        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            var data = (InstanceData)skillSlot.skillInstanceData;
            EntityStateMachine machine = skillSlot.stateMachine;
            if (machine && machine.state.GetType() != activationState.stateType) data.stepResetTimer += deltaTime;
            else data.stepResetTimer = 0f;
            if (data.stepResetTimer > stepGraceDuration) data.step = 0;
        }
    }
}
