// Stand-in for the game's content, catalogs, users, run events, achievements and the visual-only
// components this plug-in sets (RoR2 namespace, Wwise's Ak* components, ThreeEyedGames). Written from
// this plug-in's callers; not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();
        public void Add(T[] assets) => items.AddRange(assets);
        public int Length => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>(), masterPrefabs = new NamedAssetCollection<GameObject>(), projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.bodyPrefabs.Add(from.bodyPrefabs.ToArray()); to.masterPrefabs.Add(from.masterPrefabs.ToArray());
            to.projectilePrefabs.Add(from.projectilePrefabs.ToArray());
            to.survivorDefs.Add(from.survivorDefs.ToArray()); to.unlockableDefs.Add(from.unlockableDefs.ToArray());
            to.skillDefs.Add(from.skillDefs.ToArray()); to.skillFamilies.Add(from.skillFamilies.ToArray());
            to.entityStateTypes.Add(from.entityStateTypes.ToArray());
            to.effectDefs.Add(from.effectDefs.ToArray()); to.networkSoundEventDefs.Add(from.networkSoundEventDefs.ToArray());
        }
    }

    /// <summary>
    /// ReportProgress does nothing in these stubs; the game feeds the reported values into its
    /// loading progress.
    /// </summary>
    public class LoadStaticContentAsyncArgs { public void ReportProgress(float progress) { } }
    public class GetContentPackAsyncArgs { public ContentPack output = new ContentPack(); public void ReportProgress(float progress) { } }
    public class FinalizeAsyncArgs { public void ReportProgress(float progress) { } }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    /// <summary>Collects the providers, runs them to the end and keeps the packs they give.</summary>
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        internal static void Reset() { collectContentPackProviders = null; allLoadedContentPacks.Clear(); }

        internal static void Load()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (var provider in providers)
            {
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs();
                Run(provider.GenerateContentPackAsync(args));
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                allLoadedContentPacks.Add(args.output);
            }
        }
        /// <summary>
        /// Each coroutine is driven to its end at once, with any nested enumerator run inline, so
        /// Load finishes before it returns; the game steps these coroutines across frames.
        /// </summary>
        private static void Run(IEnumerator routine) { while (routine != null && routine.MoveNext()) if (routine.Current is IEnumerator inner) Run(inner); }
    }
}

namespace RoR2
{
    using RoR2.ContentManagement;

    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) { this.prefab = prefab; }
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
        public bool hidden;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;
    }

    public static class BodyCatalog
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static void Init()
        {
            bodyPrefabs.Clear();
            bodyPrefabs.AddRange(ContentManager.allLoadedContentPacks.SelectMany(p => p.bodyPrefabs));
            for (int i = 0; i < bodyPrefabs.Count; i++) bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
        }
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)bodyPrefabs.FindIndex(b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => bodyObject && bodyObject.GetComponent<CharacterBody>() ? bodyObject.GetComponent<CharacterBody>().bodyIndex : BodyIndex.None;
        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b.name == bodyName);
    }

    public static class MasterCatalog
    {
        public static GameObject FindMasterPrefab(string masterName) => ContentManager.allLoadedContentPacks.SelectMany(p => p.masterPrefabs).FirstOrDefault(m => m.name == masterName);
    }

    public static class SurvivorCatalog
    {
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static void Init() => On.RoR2.SurvivorCatalog.CallInit();
        internal static void InitOriginal()
        {
            survivorDefs.Clear();
            survivorDefs.AddRange(ContentManager.allLoadedContentPacks.SelectMany(p => p.survivorDefs).OrderBy(s => s.desiredSortPosition));
        }
    }

    public static class UnlockableCatalog
    {
        public static UnlockableDef GetUnlockableDef(string name) => ContentManager.allLoadedContentPacks.SelectMany(p => p.unlockableDefs).FirstOrDefault(u => u.cachedName == name);
    }

    public static class NetworkSoundEventCatalog
    {
        internal static void Init()
        {
            int i = 0;
            foreach (var def in ContentManager.allLoadedContentPacks.SelectMany(p => p.networkSoundEventDefs)) def.index = (Audio.NetworkSoundEventIndex)i++;
        }
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : UnityEngine.Object => Stubs.AssetFile.Game.Load<T>(path);
    }

    /// <summary>The game's language table: what the plug-in adds through the language API is read back here.</summary>
    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => strings.TryGetValue(token, out string s) ? s : token;
    }

    public class SkinDef : ScriptableObject
    {
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0];
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public UnlockableDef unlockableDef;

        /// <summary>Finds each renderer by its path under rootObject and gives it the skin's material and mesh.</summary>
        public void Apply(GameObject modelObject)
        {
            Renderer Map(Renderer r) => r ? modelObject.transform.Find(PathOf(r.transform))?.GetComponent<Renderer>() : null;
            CharacterModel model = modelObject.GetComponent<CharacterModel>();
            var infos = rendererInfos.Select(info => { info.renderer = Map(info.renderer); return info; }).ToArray();
            foreach (var info in infos) if (info.renderer) info.renderer.sharedMaterial = info.defaultMaterial;
            if (model) model.baseRendererInfos = infos;
            foreach (var replacement in meshReplacements)
                if (Map(replacement.renderer) is SkinnedMeshRenderer skinned) skinned.sharedMesh = replacement.mesh;
        }

        private string PathOf(Transform t)
        {
            var names = new List<string>();
            for (; t != null && t != rootObject.transform; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        [NonSerialized] public int currentSkinIndex = -1;
        private void Start() { if (currentSkinIndex < 0 && skins.Length > 0) ApplySkin(0); }
        public void ApplySkin(int skinIndex)
        {
            currentSkinIndex = skinIndex;
            skins[skinIndex].Apply(gameObject);
        }
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public ItemDisplayRule[] rules; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }

    public struct ItemDisplayRule
    {
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        [NonSerialized] public CharacterBody body;
        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            body.master = this;
            bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            return body;
        }
    }

    public class UserProfile
    {
        public bool toggleArtificerHover = true;
        public readonly List<string> achievements = new List<string>();
        private readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();
        public bool HasUnlockable(UnlockableDef unlockable) => !unlockable || unlockables.Contains(unlockable);
        public void GrantUnlockable(UnlockableDef unlockable) { if (unlockable && !unlockables.Contains(unlockable)) unlockables.Add(unlockable); }
        public bool HasAchievement(string identifier) => achievements.Contains(identifier);
        /// <summary>A survivor is shown locked while its unlockable is not held.</summary>
        public bool HasSurvivorUnlocked(SurvivorDef survivor) => HasUnlockable(survivor.unlockableDef);
    }

    public class LocalUser
    {
        public CharacterBody cachedBody;
        public UserProfile userProfile = new UserProfile();
        public NetworkUser currentNetworkUser;
    }

    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> localUsers = new List<LocalUser>();
        public static IReadOnlyList<LocalUser> readOnlyLocalUsersList => localUsers;
    }

    public class NetworkUser
    {
        internal static readonly List<NetworkUser> localPlayers = new List<NetworkUser>();
        public static IReadOnlyList<NetworkUser> readOnlyLocalPlayersList => localPlayers;
        public LocalUser localUser;
    }

    public enum DifficultyIndex { Invalid = -1, Easy, Normal, Hard }
    public class DifficultyDef { public float scalingValue; }
    public static class DifficultyCatalog
    {
        public static DifficultyDef GetDifficultyDef(DifficultyIndex index) => new DifficultyDef { scalingValue = (int)index + 1 };
    }
    public class GameEndingDef { public bool isWin; }
    public class RunReport { public GameEndingDef gameEnding; }

    public class Run
    {
        public static Run instance;
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        public DifficultyIndex selectedDifficulty;
        internal static void RaiseGameOver(Run run, RunReport report) => onClientGameOverGlobal?.Invoke(run, report);
        internal static void Reset() { onClientGameOverGlobal = null; instance = null; }
    }

    public class Stage
    {
        public static event Action<Stage> onStageStartGlobal;
        internal static void RaiseStart(Stage stage) => onStageStartGlobal?.Invoke(stage);
        internal static void Reset() => onStageStartGlobal = null;
    }

    public class TeleporterInteraction
    {
        public static event Action<TeleporterInteraction> onTeleporterChargedGlobal;
        internal static void RaiseCharged(TeleporterInteraction teleporter) => onTeleporterChargedGlobal?.Invoke(teleporter);
        internal static void Reset() => onTeleporterChargedGlobal = null;
    }

    /// <summary>An out-of-bounds zone: it sends a body back to a safe spot.</summary>
    public class MapZone : MonoBehaviour
    {
        public Vector3 safePosition = new Vector3(0f, 5f, 0f);
        public void TeleportBody(CharacterBody characterBody) => On.RoR2.MapZone.CallTeleportBody(this, characterBody);
        internal void TeleportBodyOriginal(CharacterBody characterBody) => TeleportHelper.TeleportBody(characterBody, safePosition);
    }

    public static class TeleportHelper
    {
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition) => On.RoR2.TeleportHelper.CallTeleportBody_CharacterBody_Vector3(body, targetFootPosition);
        internal static void TeleportBodyOriginal(CharacterBody body, Vector3 targetFootPosition)
        {
            body.transform.position = targetFootPosition;
            if (body.characterMotor) body.characterMotor.velocity = Vector3.zero;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;
        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier; this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier; this.lunarCoinReward = lunarCoinReward; this.serverTrackerType = serverTrackerType;
        }
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, nameToken, descriptionToken;
        public Type type;
    }

    /// <summary>Finds the [RegisterAchievement] classes of the loaded plug-ins and installs each for the local user.</summary>
    public static class AchievementManager
    {
        public static readonly List<AchievementDef> achievementDefs = new List<AchievementDef>();
        public static readonly List<Achievements.BaseAchievement> installed = new List<Achievements.BaseAchievement>();

        internal static void Install(IEnumerable<System.Reflection.Assembly> assemblies, LocalUser user)
        {
            foreach (var old in installed) old.OnUninstall();
            installed.Clear();
            achievementDefs.Clear();
            foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            {
                var attribute = (RegisterAchievementAttribute)Attribute.GetCustomAttribute(type, typeof(RegisterAchievementAttribute));
                if (attribute == null || type.IsAbstract) continue;
                string id = attribute.identifier.ToUpperInvariant();
                var def = new AchievementDef { identifier = attribute.identifier, unlockableRewardIdentifier = attribute.unlockableRewardIdentifier, nameToken = "ACHIEVEMENT_" + id + "_NAME", descriptionToken = "ACHIEVEMENT_" + id + "_DESCRIPTION", type = type };
                achievementDefs.Add(def);
                var achievement = (Achievements.BaseAchievement)Activator.CreateInstance(type);
                achievement.achievementDef = def;
                achievement.localUser = user;
                achievement.OnInstall();
                installed.Add(achievement);
            }
        }
    }

    // Visual-only components: property bags.
    public class ObjectScaleCurve : MonoBehaviour { public Vector3 baseScale = Vector3.one; }
    public class AnimateShaderAlpha : MonoBehaviour { public float timeMax; }
    public class ParticleSystemColorFromEffectData : MonoBehaviour { public ParticleSystem[] particleSystems; public EffectComponent effectComponent; }
    public class ScaleParticleSystemDuration : MonoBehaviour { public float newDuration; }
    public class LightIntensityCurve : MonoBehaviour { public float timeMax; public bool loop; }
}

namespace RoR2.Achievements
{
    public class BaseAchievement
    {
        public LocalUser localUser;
        public AchievementDef achievementDef;
        public UserProfile userProfile => localUser?.userProfile;
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }

        /// <summary>Records the achievement for the user and unlocks its reward.</summary>
        public void Grant()
        {
            if (userProfile.HasAchievement(achievementDef.identifier)) return;
            userProfile.achievements.Add(achievementDef.identifier);
            userProfile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier));
        }
    }
}

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public bool requireSkillReady;
        public float minDistance, maxDistance = float.PositiveInfinity;
        public MovementType movementType;
    }

    /// <summary>Each step: the first driver whose distance band holds the nearest enemy (and whose skill is ready, if asked) is used.</summary>
    public class BaseAI : MonoBehaviour
    {
        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterMaster>().GetBody();
            if (!body) return;
            InputBankTest input = body.inputBank;
            HurtBox enemy = Targets.Enemies(body.teamComponent.teamIndex).Where(h => h.healthComponent.gameObject != body.gameObject)
                .OrderBy(h => Vector3.Distance(h.transform.position, body.corePosition)).FirstOrDefault();
            bool[] press = new bool[4];
            input.moveVector = Vector3.zero;
            if (enemy)
            {
                Vector3 toEnemy = enemy.transform.position - body.corePosition;
                float distance = toEnemy.magnitude;
                input.aimDirection = toEnemy;
                AISkillDriver driver = GetComponents<AISkillDriver>().FirstOrDefault(d => distance >= d.minDistance && distance <= d.maxDistance
                    && (!d.requireSkillReady || d.skillSlot == SkillSlot.None || body.skillLocator.GetSkill(d.skillSlot) && body.skillLocator.GetSkill(d.skillSlot).IsReady()));
                if (driver)
                {
                    if (driver.skillSlot != SkillSlot.None) press[(int)driver.skillSlot] = true;
                    Vector3 flat = new Vector3(toEnemy.x, 0, toEnemy.z).normalized;
                    input.moveVector = driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? flat : driver.movementType == AISkillDriver.MovementType.FleeMoveTarget ? -flat : Vector3.zero;
                }
            }
            input.skill1.PushState(press[0]); input.skill2.PushState(press[1]); input.skill3.PushState(press[2]); input.skill4.PushState(press[3]);
            // The jump button is always released here, so this AI never jumps; the game's AI can
            // jump while it follows a path.
            input.jump.PushState(false);
        }
    }
}

namespace ThreeEyedGames
{
    public class Decal : UnityEngine.MonoBehaviour { public UnityEngine.Material Material; }
}

namespace AK.Wwise
{
    public class WwiseObjectReference { public string ObjectName; }
    public class Event { public WwiseObjectReference WwiseObjectReference; }
    public class Bank { public WwiseObjectReference WwiseObjectReference; }
}

public enum AkActionOnEventType { AkActionOnEventType_Stop, AkActionOnEventType_Pause, AkActionOnEventType_Resume }
public enum AkCurveInterpolation { AkCurveInterpolation_Linear = 4 }

/// <summary>Wwise sound components: property bags, no sound is played.</summary>
public class AkBank : UnityEngine.MonoBehaviour
{
    public List<int> triggerList = new List<int>(), unloadTriggerList = new List<int>();
    public AK.Wwise.Bank data;
    public bool useOtherObject, decodeBank, overrideLoadSetting, loadAsynchronous, saveDecodedBank;
}
public class AkEvent : UnityEngine.MonoBehaviour
{
    public List<int> triggerList = new List<int>();
    public bool useOtherObject, enableActionOnEvent, useCallbacks;
    public AkActionOnEventType actionOnEventType;
    public AkCurveInterpolation curveInterpolation;
    public AK.Wwise.Event data;
    public uint playingId;
    public UnityEngine.GameObject soundEmitterObject;
    public float transitionDuration;
}
public class AkGameObj : UnityEngine.MonoBehaviour
{
    public float scalingFactor = 1f;
    public bool isStaticAfterDelay, isEnvironmentAware, isStaticObject, doOrientation, forceUpdateEveryFrame;
}
public class AkTriggerDisable : UnityEngine.MonoBehaviour { }

namespace HG
{
    /// <summary>Only the namespace is named by the plug-in.</summary>
    public static class ArrayUtils { }
}

namespace Rewired.ComponentControls.Effects
{
    using UnityEngine;

    /// <summary>A spinning component: a property bag, nothing turns.</summary>
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum Speed { Slow, Fast }
        public enum RotationAxis { X, Y, Z }
        public Speed speed;
        public float slowRotationSpeed, fastRotationSpeed;
        public RotationAxis rotateAroundAxis;
        public Space relativeTo;
        public bool reverse;
    }
}
