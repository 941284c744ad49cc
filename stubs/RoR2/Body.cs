// Stand-in for the game's character body parts (RoR2 namespace): body stats, a motor on a flat
// ground at y = 0 with gravity, health, teams, input, the model and its child locator. Written from
// this plug-in's callers; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex { None = -1 }

    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, IgnoreFallDamage = 1 }

        public string baseNameToken, subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public BodyFlags bodyFlags;
        public bool autoCalculateLevelStats, hideCrosshair, isPlayerControlled;
        public float baseMaxHealth, baseRegen, baseMaxShield, baseMoveSpeed, baseAcceleration, baseJumpPower, baseDamage, baseAttackSpeed, baseCrit, baseArmor;
        public float levelMaxHealth, levelRegen, levelMaxShield, levelMoveSpeed, levelJumpPower, levelDamage, levelAttackSpeed, levelCrit, levelArmor;
        public int baseJumpCount = 1;
        public float radius = 1f;
        public float level = 1f;
        public BodyIndex bodyIndex = BodyIndex.None;
        [NonSerialized] public bool isSprinting;
        [NonSerialized] public float aimTimer;
        [NonSerialized] public CharacterMaster master;
        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        public float maxHealth { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; set; }
        public float armor { get; private set; }

        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => transform.position + Vector3.up * radius;
        public Vector3 aimOrigin => corePosition;

        private void Awake() => RecalculateStats();

        private void FixedUpdate() => aimTimer -= Time.fixedDeltaTime;

        /// <summary>Each stat is its base value plus its per-level growth for every level past the first.</summary>
        public void RecalculateStats()
        {
            // Items and sprinting play no part here, unlike the game, where items change these
            // stats and sprinting multiplies move speed.
            float levels = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * levels;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * levels;
            maxJumpCount = baseJumpCount;
            damage = baseDamage + levelDamage * levels;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levels;
            crit = baseCrit + levelCrit * levels;
            armor = baseArmor + levelArmor * levels + (HasBuff(RoR2Content.Buffs.SmallArmorBoost) ? 100f : 0f);
        }

        public void SetAimTimer(float duration) => aimTimer = duration;
        /// <summary>
        /// Stats are rebuilt at once on each buff change here, whereas the game marks them dirty
        /// and rebuilds them on a later update.
        /// </summary>
        public void AddBuff(BuffDef buff) { buffs[buff] = GetBuffCount(buff) + 1; RecalculateStats(); }
        public void RemoveBuff(BuffDef buff) { if (GetBuffCount(buff) > 0) buffs[buff]--; RecalculateStats(); }
        public int GetBuffCount(BuffDef buff) => buff != null && buffs.TryGetValue(buff, out int n) ? n : 0;
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;
        /// <summary>
        /// The body is empty in this stub, so nothing is raised, whereas the game sends the jump
        /// event to every client.
        /// </summary>
        public void TriggerJumpEventGlobally() { }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public struct HitGroundInfo { public Vector3 velocity, position; }
        public delegate void HitGroundDelegate(ref HitGroundInfo hitGroundInfo);
        public static float gravity = -30f;

        [NonSerialized] public Vector3 velocity, rootMotion, moveDirection;
        [NonSerialized] public int jumpCount;
        [NonSerialized] public bool disableAirControlUntilCollision;
        public float airControl = 0.25f;
        public bool isGrounded { get; private set; } = true;
        public event HitGroundDelegate onHitGroundAuthority;
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
        public CharacterBody body => GetComponent<CharacterBody>();

        private void Awake() => isGrounded = transform.position.y <= 0f;

        /// <summary>Steers the horizontal velocity toward the move input, applies gravity and root motion, then lands on y = 0.</summary>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            CharacterBody b = body;
            Vector3 target = moveDirection * (b ? b.moveSpeed : 0f);
            float rate = (b ? b.acceleration : 0f) * (isGrounded ? 1f : disableAirControlUntilCollision ? 0f : airControl) * dt;
            Vector3 flat = new Vector3(velocity.x, 0, velocity.z), toward = new Vector3(target.x, 0, target.z) - flat;
            flat = toward.magnitude <= rate ? new Vector3(target.x, 0, target.z) : flat + toward.normalized * rate;
            velocity = new Vector3(flat.x, velocity.y, flat.z);
            if (isGrounded && (velocity.y > 0f || rootMotion.y > 0f || Motor && Motor.ungroundTimer > 0f)) Leave();
            if (!isGrounded) velocity.y += gravity * dt;
            Vector3 position = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            if (Motor) Motor.ungroundTimer -= dt;
            if (position.y <= 0f)
            {
                position.y = 0f;
                if (!isGrounded && !(Motor && Motor.ungroundTimer > 0f)) Land();
            }
            transform.position = position;
        }

        internal void Leave()
        {
            if (!isGrounded) return;
            isGrounded = false;
            On.RoR2.CharacterMotor.CallOnLeaveStableGround(this);
        }

        private void Land()
        {
            isGrounded = true;
            var info = new HitGroundInfo { velocity = velocity, position = new Vector3(transform.position.x, 0f, transform.position.z) };
            velocity.y = 0f;
            jumpCount = 0;
            onHitGroundAuthority?.Invoke(ref info);
            On.RoR2.CharacterMotor.CallOnLanded(this);
        }

        public void OnLeaveStableGround() { }
        public void OnLanded() { }
    }

    public class CharacterDirection : MonoBehaviour
    {
        [NonSerialized] public Vector3 moveVector;
        public Transform targetTransform;
        private Vector3 _forward = Vector3.forward;
        public Vector3 forward
        {
            get => _forward;
            set
            {
                _forward = value;
                Vector3 flat = new Vector3(value.x, 0, value.z);
                if (targetTransform && flat.sqrMagnitude > 1e-6f) targetTransform.rotation = Quaternion.LookRotation(flat);
            }
        }
        /// <summary>
        /// The facing snaps to the move vector in one step here, whereas the game turns it
        /// gradually at the direction's turn speed.
        /// </summary>
        private void FixedUpdate() { if (moveVector.sqrMagnitude > 1e-6f) forward = new Vector3(moveVector.x, 0, moveVector.z); }
    }

    public class HealthComponent : MonoBehaviour
    {
        [NonSerialized] public float health = -1f;
        [NonSerialized] public DamageInfo lastDamage;
        [NonSerialized] public bool isInFrozenState;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 100f;
        public bool alive => health > 0f;

        private void Start() { if (health < 0f) health = fullHealth; }

        /// <summary>Lowers health by the damage (doubled on a crit) less armor; nothing while invincible.</summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (health < 0f) health = fullHealth;
            if (!alive || body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            float armor = body ? body.armor : 0f;
            // Shield, barrier, force and damage type are ignored here, and a body brought to zero
            // health is not killed, unlike the game.
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f) * (armor >= 0 ? 100f / (100f + armor) : 2f - 100f / (100f - armor));
            health = Mathf.Max(0f, health - amount);
            lastDamage = damageInfo;
        }
    }

    public enum TeamIndex { None = -1, Neutral = 0, Player = 1, Monster = 2 }

    public struct TeamMask
    {
        public int mask;
        public static TeamMask all => new TeamMask { mask = ~0 };
        public bool HasTeam(TeamIndex team) => team >= 0 && (mask & (1 << (int)team)) != 0;
        public static TeamMask GetUnprotectedTeams(TeamIndex team) => new TeamMask { mask = team < 0 ? ~0 : ~(1 << (int)team) };
    }

    public class TeamComponent : MonoBehaviour { public TeamIndex teamIndex = TeamIndex.None; }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown, hasPressBeenClaimed;
            public bool justPressed => down && !wasDown;
            public bool justReleased => !down && wasDown;
            public void PushState(bool newState)
            {
                if (!newState) hasPressBeenClaimed = false;
                wasDown = down;
                down = newState;
            }
        }
        [NonSerialized] public ButtonState skill1, skill2, skill3, skill4, jump, sprint;
        [NonSerialized] public Vector3 moveVector;
        private Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection { get => _aimDirection; set => _aimDirection = value.normalized; }
        public Vector3 aimOrigin => GetComponent<CharacterBody>() ? GetComponent<CharacterBody>().aimOrigin : transform.position;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public bool ignoreOverlays;
        }
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public ChildLocator childLocator => GetComponent<ChildLocator>();
    }

    public class ChildLocator : MonoBehaviour
    {
        public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    public class HurtBox : MonoBehaviour
    {
        public HurtBoxGroup hurtBoxGroup;
        public HealthComponent healthComponent;
        public bool isBullseye = true;
        public TeamIndex teamIndex => healthComponent && healthComponent.body ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
    }

    /// <summary>A box centered on its transform, sized by its scale.</summary>
    public class HitBox : MonoBehaviour
    {
        public bool Contains(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position), size = transform.lossyScale * 0.5f;
            return Math.Abs(local.x) <= Math.Abs(size.x) && Math.Abs(local.y) <= Math.Abs(size.y) && Math.Abs(local.z) <= Math.Abs(size.z);
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class AimAnimator : MonoBehaviour
    {
        public bool enableAimWeight;
        public Animator animatorComponent;
    }

    public class Inventory : MonoBehaviour
    {
        private readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();
        public int GetItemCountEffective(ItemDef item) => item != null && items.TryGetValue(item, out int n) ? n : 0;
        public void GiveItem(ItemDef item, int count = 1) => items[item] = GetItemCountEffective(item) + count;
    }

    public class BuffDef : ScriptableObject { }
    public class ItemDef : ScriptableObject { }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef HiddenInvincibility = Named<BuffDef>("HiddenInvincibility");
            public static readonly BuffDef SmallArmorBoost = Named<BuffDef>("SmallArmorBoost");
        }
        public static class Items
        {
            public static readonly ItemDef JumpBoost = Named<ItemDef>("JumpBoost");
        }
        private static T Named<T>(string name) where T : ScriptableObject { var t = ScriptableObject.CreateInstance<T>(); t.name = name; return t; }
    }

    public struct LayerIndex
    {
        public int intVal;
        public static LayerIndex GetAppropriateFakeLayerForTeam(TeamIndex team) => new LayerIndex { intVal = team == TeamIndex.Player ? 22 : 23 };
        public static class CommonMasks { public static LayerMask bullet => 1; }
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public Vector3 idealLocalCameraPos;
        public float pivotVerticalOffset;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard, Aura }
        public CharacterCameraParams cameraParams;
        [NonSerialized] public readonly List<AimRequest> aimRequests = new List<AimRequest>();

        public class AimRequest : IDisposable
        {
            private readonly CameraTargetParams owner;
            public AimType aimType;
            internal AimRequest(CameraTargetParams owner, AimType type) { this.owner = owner; aimType = type; }
            public void Dispose() => owner.aimRequests.Remove(this);
        }

        public AimRequest RequestAimType(AimType aimType)
        {
            var request = new AimRequest(this, aimType);
            aimRequests.Add(request);
            return request;
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : UnityEngine.MonoBehaviour
    {
        [System.NonSerialized] public float ungroundTimer;
        [System.NonSerialized] public int collidableLayersRebuilt;
        /// <summary>
        /// Only counts calls in this stub, whereas the kinematic motor recomputes the layers its
        /// capsule collides with.
        /// </summary>
        public void RebuildCollidableLayers() => collidableLayersRebuilt++;
        public void ForceUnground(float time = 0.1f)
        {
            ungroundTimer = time;
            GetComponent<RoR2.CharacterMotor>()?.Leave();
        }
    }
}
