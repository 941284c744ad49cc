// Stand-in for the game's combat parts (RoR2, RoR2.Orbs, RoR2.Projectile): damage, a distance-check
// blast, a box-check melee attack, effects, target search, orbs that arrive after their duration,
// projectiles that fly straight. Written from this plug-in's callers; not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags] public enum DamageType : ulong { Generic = 0, Stun1s = 1 << 5 }
    public enum DamageSource { NoneSpecified, Primary, Secondary, Utility, Special }
    public enum DamageColorIndex { Default, Bleed, Item }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }
    public struct ProcChainMask { public uint mask; }

    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageSource damageSource;
        public static implicit operator DamageTypeCombo(DamageType type) => new DamageTypeCombo { damageType = type };
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public GameObject attacker, inflictor;
        public Vector3 force, position;
        public bool crit;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    internal static class Targets
    {
        /// <summary>The live main hurt boxes of the scene that are not of the given team.</summary>
        internal static IEnumerable<HurtBox> Enemies(TeamIndex team) => Stubs.Host.Live<HurtBox>()
            .Where(h => h.isBullseye && h.healthComponent && h.healthComponent.alive && h.teamIndex != team);
    }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }
        public float radius, baseDamage, procCoefficient = 1f;
        public Vector3 position, bonusForce;
        public float baseForce;
        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public FalloffModel falloffModel;
        public AttackerFiltering attackerFiltering;
        public DamageTypeCombo damageType;

        /// <summary>Damages each enemy whose hurt box lies within the radius, once.</summary>
        public Result Fire()
        {
            // The falloff model, forces and procs are ignored here, so every enemy in range takes
            // the full baseDamage, whereas the game lowers damage with distance under Linear and
            // SweetSpot.
            var hit = Targets.Enemies(teamIndex)
                .Where(h => Vector3.Distance(h.transform.position, position) <= radius)
                .Where(h => !(attackerFiltering == AttackerFiltering.NeverHitSelf && h.healthComponent.gameObject == attacker))
                .Select(h => h.healthComponent).Distinct().ToList();
            foreach (HealthComponent target in hit)
                target.TakeDamage(new DamageInfo { damage = baseDamage, attacker = attacker, inflictor = inflictor, crit = crit, position = position, procCoefficient = procCoefficient, damageColorIndex = damageColorIndex, damageType = damageType });
            return new Result { hitCount = hit.Count };
        }
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f, pushAwayForce;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public Audio.NetworkSoundEventIndex impactSound;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        private readonly List<HealthComponent> ignored = new List<HealthComponent>();

        /// <summary>Damages each enemy whose hurt box lies inside one of the group's boxes, once per attack.</summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            bool any = false;
            foreach (HurtBox h in Targets.Enemies(teamIndex).ToList())
            {
                if (ignored.Contains(h.healthComponent) || h.healthComponent.gameObject == attacker) continue;
                if (!hitBoxGroup.hitBoxes.Any(b => b && b.Contains(h.transform.position))) continue;
                ignored.Add(h.healthComponent);
                // Push-away force, the impact sound and procs are ignored here, unlike the game.
                h.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker, inflictor = inflictor, crit = isCrit, position = h.transform.position, procCoefficient = procCoefficient, damageColorIndex = damageColorIndex, damageType = damageType, force = forceVector });
                if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = h.transform.position }, true);
                hitResults?.Add(h);
                any = true;
            }
            return any;
        }
    }

    /// <summary>No items or procs exist here, so hits raise nothing further.</summary>
    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f, genericFloat;
        public Color color;
        public GameObject hurtBoxRoot;
        public void SetHurtBoxReference(HurtBox hurtBox) => hurtBoxRoot = hurtBox ? hurtBox.healthComponent.gameObject : null;
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale;
        public string soundName;
        [NonSerialized] public EffectData effectData;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low, Medium, High }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public bool DoNotPool, DoNotCullPool;
    }

    public class EffectManagerHelper : MonoBehaviour
    {
        public class Pool { public void ReturnObject(EffectManagerHelper helper) => helper.gameObject.SetActive(false); }
        [NonSerialized] public Pool OwningPool;
    }

    public static class EffectManager
    {
        private static readonly EffectManagerHelper.Pool pool = new EffectManagerHelper.Pool();

        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            // The transmit flag is ignored and the effect is only made locally, whereas the game
            // sends it over the network.
            GameObject instance = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = instance.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData;
                if (component.applyScale) instance.transform.localScale = Vector3.one * effectData.scale;
            }
        }
        public static bool ShouldUsePooledEffect(GameObject effectPrefab)
        {
            VFXAttributes attributes = effectPrefab.GetComponent<VFXAttributes>();
            return attributes && !attributes.DoNotPool;
        }
        public static EffectManagerHelper GetAndActivatePooledEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation)
        {
            // A fresh instance is made on each call and none is reused, whereas the game's pool
            // hands back earlier instances.
            GameObject instance = UnityEngine.Object.Instantiate(effectPrefab, position, rotation);
            EffectManagerHelper helper = instance.AddComponent<EffectManagerHelper>();
            helper.OwningPool = pool;
            return helper;
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public Audio.NetworkSoundEventIndex index = Audio.NetworkSoundEventIndex.Invalid;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public struct Wave { public float amplitude, frequency; }
        public Wave wave;
    }

    /// <summary>A target marker: stores its target; nothing is drawn.</summary>
    public class Indicator
    {
        public readonly GameObject owner, visualizerPrefab;
        public bool active;
        public Transform targetTransform;
        public Indicator(GameObject owner, GameObject visualizerPrefab) { this.owner = owner; this.visualizerPrefab = visualizerPrefab; }
    }

    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS;
        public Vector3 searchOrigin, searchDirection;
        public SortMode sortMode;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        private List<HurtBox> candidates = new List<HurtBox>();

        /// <summary>Takes the live hurt boxes of the masked teams within the distance and angle; the flat world blocks no sight line above ground.</summary>
        public void RefreshCandidates()
        {
            candidates = Stubs.Host.Live<HurtBox>()
                .Where(h => h.isBullseye && h.healthComponent && h.healthComponent.alive && teamMaskFilter.HasTeam(h.teamIndex))
                .Where(h => Vector3.Distance(h.transform.position, searchOrigin) <= maxDistanceFilter)
                .Where(h => searchDirection == Vector3.zero || Vector3.Angle(searchDirection, h.transform.position - searchOrigin) <= maxAngleFilter)
                .Where(h => !filterByLoS || h.transform.position.y >= 0f)
                .ToList();
            // Every sort mode except None orders by distance alone here, whereas the game sorts by
            // angle under Angle and by both under DistanceAndAngle.
            if (sortMode != SortMode.None) candidates = candidates.OrderBy(h => Vector3.Distance(h.transform.position, searchOrigin)).ToList();
        }
        public void FilterOutGameObject(GameObject gameObject) => candidates.RemoveAll(h => h.healthComponent.gameObject == gameObject);
        public IEnumerable<HurtBox> GetResults() => candidates;
    }

    public struct HurtBoxReference
    {
        public NetworkInstanceId rootId;
        public static HurtBoxReference FromHurtBox(HurtBox hurtBox) =>
            new HurtBoxReference { rootId = hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.GetComponent<NetworkIdentity>() ? hurtBox.healthComponent.GetComponent<NetworkIdentity>().netId : default };
        public HurtBox ResolveHurtBox()
        {
            GameObject root = NetworkIdentity.Find(rootId);
            // Whatever hurt box was referenced, this stub resolves to the main hurt box of the
            // root's model, whereas the game's reference also keeps which hurt box it was.
            return root ? root.GetComponent<ModelLocator>()?.modelTransform.GetComponent<HurtBoxGroup>()?.mainHurtBox : null;
        }
    }

    public static class NetworkExtensions
    {
        public static void Write(this NetworkWriter writer, HurtBoxReference reference) => writer.Write(reference.rootId);
        public static HurtBoxReference ReadHurtBoxReference(this NetworkReader reader) => new HurtBoxReference { rootId = reader.ReadNetworkId() };
    }

    public static class Util
    {
        /// <summary>No sound is played here.</summary>
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
        /// <summary>
        /// The master is ignored here, so luck never changes the roll, unlike the game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        public static GameObject FindNetworkObject(NetworkInstanceId id) => NetworkIdentity.Find(id);

        /// <summary>Turns the direction by a random spread between min and max degrees, then by the bonus yaw and pitch (negative pitch is up).</summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            Vector3 right = Vector3.Cross(Vector3.up, aimDirection).normalized;
            if (right == Vector3.zero) right = Vector3.right;
            float spread = UnityEngine.Random.Range(minSpread, maxSpread), turn = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float yaw = Mathf.Cos(turn) * spread * spreadYawScale + bonusYaw, pitch = Mathf.Sin(turn) * spread * spreadPitchScale + bonusPitch;
            return Quaternion.AngleAxis(yaw, Vector3.up) * (Quaternion.AngleAxis(pitch, right) * aimDirection);
        }
    }
}

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }
}

namespace RoR2.Networking
{
    /// <summary>Only the namespace is named by the plug-in.</summary>
    public static class NetworkManagerSystem { }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        internal float timeLeft;
        public float distanceToTarget => target ? Vector3.Distance(origin, target.transform.position) : 0f;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    /// <summary>Begins each orb when added and calls its arrival once its duration has passed.</summary>
    public class OrbManager
    {
        public static OrbManager instance = new OrbManager();
        internal readonly List<Orb> orbs = new List<Orb>();
        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.timeLeft = orb.duration;
            orbs.Add(orb);
        }
        internal void FixedUpdate(float dt)
        {
            foreach (Orb orb in orbs.ToList())
            {
                orb.timeLeft -= dt;
                if (orb.timeLeft > 0f) continue;
                orbs.Remove(orb);
                orb.OnArrival();
            }
        }
    }

    public class DevilOrb : Orb
    {
        public enum EffectType { Skull, Wisp }
        public float damageValue, scale, procCoefficient = 1f;
        public TeamIndex teamIndex;
        public GameObject attacker;
        public DamageColorIndex damageColorIndex;
        public EffectType effectType;
        public bool isCrit;
        public ProcChainMask procChainMask;

        public override void Begin() => On.RoR2.Orbs.DevilOrb.CallBegin(this);
        public override void OnArrival() => On.RoR2.Orbs.DevilOrb.CallOnArrival(this);

        internal void OriginalBegin() => duration = distanceToTarget / 20f;
        internal void OriginalOnArrival()
        {
            if (!target || !target.healthComponent) return;
            target.healthComponent.TakeDamage(new DamageInfo { damage = damageValue, attacker = attacker, crit = isCrit, procCoefficient = procCoefficient, position = target.transform.position, damageColorIndex = damageColorIndex });
        }

        /// <summary>The nearest enemy hurt box within range of the position.</summary>
        public HurtBox PickNextTarget(Vector3 position, float range)
        {
            var search = new BullseyeSearch
            {
                searchOrigin = position,
                teamMaskFilter = TeamMask.GetUnprotectedTeams(teamIndex),
                maxDistanceFilter = range,
                sortMode = BullseyeSearch.SortMode.Distance,
            };
            search.RefreshCandidates();
            if (attacker) search.FilterOutGameObject(attacker);
            return search.GetResults().FirstOrDefault();
        }
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public float procCoefficient = 1f;
        [NonSerialized] public GameObject owner, ghost;
        [NonSerialized] public TeamIndex teamIndex = TeamIndex.None;
        private void Start() { if (ghostPrefab) ghost = Instantiate(ghostPrefab, transform); }
    }

    public class ProjectileGhostController : MonoBehaviour { public bool inheritScaleFromProjectile; }

    public class ProjectileDamage : MonoBehaviour
    {
        public DamageTypeCombo damageType;
        [NonSerialized] public float damage, force;
        [NonSerialized] public bool crit;
        public DamageColorIndex damageColorIndex;
    }

    /// <summary>Flies along its rotation; with a rigidbody that uses gravity, it falls as it flies.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 40f;
        private Vector3 velocity;
        private bool falls;
        private void Start()
        {
            velocity = transform.forward * desiredForwardSpeed;
            falls = GetComponent<Rigidbody>() && GetComponent<Rigidbody>().useGravity;
        }
        private void FixedUpdate()
        {
            if (falls) velocity += Physics.gravity * Time.fixedDeltaTime;
            transform.position += velocity * Time.fixedDeltaTime;
        }
    }

    public class ProjectileFuse : MonoBehaviour
    {
        public float fuse = 1f;
        private void FixedUpdate()
        {
            fuse -= Time.fixedDeltaTime;
            // Detonate is called directly here, whereas the game raises the fuse's own event and
            // leaves the response to its listeners.
            if (fuse <= 0f) GetComponent<ProjectileExplosion>()?.Detonate();
        }
    }

    /// <summary>Blasts with its own radius and coefficient of the projectile's damage, then is gone.</summary>
    public class ProjectileExplosion : MonoBehaviour
    {
        public BlastAttack.FalloffModel falloffModel;
        public float blastRadius, blastDamageCoefficient = 1f, blastProcCoefficient = 1f;
        public Vector3 bonusBlastForce;
        public GameObject childrenProjectilePrefab;
        public bool fireChildren, childrenInheritDamageType;
        public int childrenCount;
        public float childrenDamageCoefficient;

        public void Detonate()
        {
            var controller = GetComponent<ProjectileController>();
            var damage = GetComponent<ProjectileDamage>();
            if (blastRadius > 0f)
                new BlastAttack
                {
                    radius = blastRadius, baseDamage = damage.damage * blastDamageCoefficient, procCoefficient = blastProcCoefficient,
                    position = transform.position, attacker = controller.owner, inflictor = gameObject, teamIndex = controller.teamIndex,
                    crit = damage.crit, falloffModel = falloffModel, damageType = damage.damageType, damageColorIndex = damage.damageColorIndex,
                }.Fire();
            if (fireChildren && childrenProjectilePrefab)
                for (int i = 0; i < childrenCount; i++)
                {
                    // Each child leaves from the same point along the parent's rotation, with no
                    // random angle offset as in the game and with zero force.
                    GameObject child = ProjectileManager.instance.FireProjectile(childrenProjectilePrefab, transform.position, transform.rotation, controller.owner, damage.damage * childrenDamageCoefficient, 0f, damage.crit);
                    if (childrenInheritDamageType) child.GetComponent<ProjectileDamage>().damageType = damage.damageType;
                }
            Destroy(gameObject);
        }
    }

    /// <summary>Detonates on meeting the ground or an enemy, after its lifetime after impact.</summary>
    public class ProjectileImpactExplosion : ProjectileExplosion
    {
        public float lifetimeAfterImpact;
        private float impactAge = -1f;
        private void FixedUpdate()
        {
            if (impactAge < 0f)
            {
                TeamIndex team = GetComponent<ProjectileController>().teamIndex;
                if (transform.position.y <= 0f || Targets.Enemies(team).Any(h => Vector3.Distance(h.transform.position, transform.position) <= 1f)) impactAge = 0f;
                else return;
                if (transform.position.y < 0f) transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                if (GetComponent<ProjectileSimple>()) GetComponent<ProjectileSimple>().enabled = false;
            }
            impactAge += Time.fixedDeltaTime;
            if (impactAge >= lifetimeAfterImpact) Detonate();
        }
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        public GameObject FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            // The target and speedOverride arguments are ignored here, whereas the game applies
            // them to the new projectile.
            GameObject projectile = UnityEngine.Object.Instantiate(prefab, position, rotation);
            var controller = projectile.GetComponent<ProjectileController>();
            controller.owner = owner;
            controller.teamIndex = owner && owner.GetComponent<TeamComponent>() ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.None;
            var projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.force = force;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
            return projectile;
        }
    }
}
