// Stand-in for the game's entity states (EntityStates namespace): the base states a skill or a body
// runs on a state machine, the main character state that turns input into jumps and skill use, and
// the few game states this plug-in names. Written from this plug-in's callers; not the game's code.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        private Type _stateType;
        public SerializableEntityStateType(Type stateType) { _stateType = stateType; }
        public Type stateType => _stateType;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub; the game's state checks whether this instance has network
        /// authority over the machine's object, so code guarded by it runs here on every instance.
        /// </summary>
        protected bool isAuthority => true;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += GetDeltaTime();
        public virtual void Update() => age += Time.deltaTime;
        public virtual void Reset() { fixedAge = 0f; age = 0f; }
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() => outer.GetComponent<T>();
        protected float GetDeltaTime() => Time.fixedDeltaTime;
        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();
        protected AimAnimator GetAimAnimator() => GetModelTransform()?.GetComponent<AimAnimator>();
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected Transform FindModelChild(string childName) => GetModelChildLocator()?.FindChild(childName);

        protected void PlayAnimation(string layerName, string animationStateName) => PlayOn(GetModelAnimator(), layerName, animationStateName, null, 0f);
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration) => PlayOn(GetModelAnimator(), layerName, animationStateName, playbackRateParam, duration);
        /// <summary>
        /// The transition and crossfade durations are dropped here, so each overload only records
        /// the state name and sets the rate parameter; the game's PlayCrossfade blends into the new
        /// state over crossfadeDuration.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition) => PlayOn(GetModelAnimator(), layerName, animationStateName, playbackRateParam, duration);
        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) => PlayOn(GetModelAnimator(), layerName, animationStateName, playbackRateParam, duration);

        private static void PlayOn(Animator animator, string layerName, string stateName, string playbackRateParam, float duration)
        {
            if (!animator) return;
            animator.playing[layerName] = stateName;
            if (playbackRateParam != null) animator.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
        }
    }

    public class Uninitialized : EntityState { }
    public class Idle : EntityState { }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f, damageStat, critStat, moveSpeedStat;
        protected bool isGrounded => !characterMotor || characterMotor.isGrounded;

        public override void OnEnter()
        {
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        protected void SmallHop(CharacterMotor motor, float verticalVelocity)
        {
            if (!motor) return;
            motor.Motor.ForceUnground();
            motor.velocity = new Vector3(motor.velocity.x, Mathf.Max(motor.velocity.y, verticalVelocity), motor.velocity.z);
        }
        /// <summary>Camera recoil: nothing to show here.</summary>
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;
    }

    /// <summary>Moves by the input, jumps on a jump press and uses each skill whose button is down.</summary>
    public class GenericCharacterMain : BaseState
    {
        public struct SmoothingParameters { public float intoJumpTransitionTime; }
        protected SmoothingParameters smoothingParameters = new SmoothingParameters { intoJumpTransitionTime = 0.05f };
        protected bool jumpInputReceived;
        protected Animator modelAnimator;
        protected bool hasCharacterMotor => characterMotor;
        protected bool hasInputBank => inputBank;
        protected bool hasModelAnimator => modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasInputBank) return;
            if (hasCharacterMotor) characterMotor.moveDirection = inputBank.moveVector;
            if (characterDirection)
                characterDirection.moveVector = inputBank.moveVector.sqrMagnitude > 0f && characterBody.aimTimer <= 0f ? inputBank.moveVector : inputBank.aimDirection;
            jumpInputReceived = inputBank.jump.justPressed;
            ProcessJump();
            jumpInputReceived = false;
            if (!skillLocator) return;
            HandleSkill(skillLocator.primary, ref inputBank.skill1);
            HandleSkill(skillLocator.secondary, ref inputBank.skill2);
            HandleSkill(skillLocator.utility, ref inputBank.skill3);
            HandleSkill(skillLocator.special, ref inputBank.skill4);
        }

        /// <summary>A held button uses the skill whenever it can; a must-press skill takes each press once.</summary>
        private static void HandleSkill(GenericSkill slot, ref InputBankTest.ButtonState button)
        {
            if (slot && slot.skillDef && button.down && (!slot.skillDef.mustKeyPress || !button.hasPressBeenClaimed) && slot.ExecuteIfReady())
                button.hasPressBeenClaimed = true;
        }

        public virtual void ProcessJump()
        {
            if (jumpInputReceived && hasCharacterMotor && characterMotor.jumpCount < characterBody.maxJumpCount)
            {
                ApplyJumpVelocity(characterMotor, characterBody, 1f, 1f);
                characterMotor.jumpCount++;
            }
        }

        /// <summary>
        /// The vault argument is ignored in this stub, while the game's version uses it to shape
        /// the jump velocity.
        /// </summary>
        public static void ApplyJumpVelocity(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault = false)
        {
            Vector3 velocity = characterMotor.moveDirection * characterBody.moveSpeed * horizontalBonus;
            velocity.y = characterBody.jumpPower * verticalBonus;
            characterMotor.Motor.ForceUnground();
            characterMotor.velocity = velocity;
        }
    }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.1f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Huntress
{
    public class ArrowRain : BaseState
    {
        public static GameObject areaIndicatorPrefab = Stubs.AssetFile.Game.Load<GameObject>("RoR2/Base/Huntress/HuntressArrowRainIndicator.prefab");
    }
}

namespace EntityStates.Mage
{
    public class FlyUpState : BaseState
    {
        public static AnimationCurve speedCoefficientCurve = MakeCurve();
        private static AnimationCurve MakeCurve()
        {
            var curve = new AnimationCurve();
            curve.AddKey(0f, 3f);
            curve.AddKey(1f, 0f);
            return curve;
        }
    }
}

namespace EntityStates.VagrantMonster
{
    /// <summary>Only the namespace is named by the plug-in.</summary>
    public class ChargeMegaNova : BaseState { }
}

namespace RoR2
{
    public static class EntityStateCatalog
    {
        public static EntityStates.EntityState InstantiateState(EntityStates.SerializableEntityStateType type) =>
            (EntityStates.EntityState)Activator.CreateInstance(type.stateType);
    }
}
