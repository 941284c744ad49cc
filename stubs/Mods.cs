// Stand-ins for the mod loader and the mod libraries this plug-in names: BepInEx (plug-in attributes,
// config file, logger, chainloader), R2API (prefab clone, sound banks, language, skin icon, networked
// messages), MMHOOK's On.* hooks, the scepter mod (AncientScepter) and the emotes mod (EmotesAPI).
// Written from this plug-in's callers; not those libraries' code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        /// <summary>Where the config files go; the host sets it.</summary>
        public static string ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info : new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            Info.Instance = this;
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
            Logger = new Logging.ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        /// <summary>Every line logged through any source, newest last.</summary>
        public static readonly List<string> lines = new List<string>();
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        private void Log(string level, object data) { lines.Add($"[{level}:{SourceName}] {data}"); Console.Error.WriteLine(lines.Last()); }
        public void LogError(object data) => Log("Error", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogDebug(object data) => Log("Debug", data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        public abstract object BoxedValue { get; set; }
        public abstract object DefaultValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        internal ConfigEntry(ConfigFile file, T defaultValue) { this.file = file; value = defaultValue; Default = defaultValue; }
        public T Default { get; }
        public override object DefaultValue => Default;
        public T Value { get => value; set { this.value = value; file.Save(); } }
        public override object BoxedValue { get => value; set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
    }

    /// <summary>A "[Section]" / "Key = Value" file: values found in it win over defaults; each bind writes the file back.</summary>
    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = (ConfigEntry<T>)entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry == null)
            {
                entry = new ConfigEntry<T>(this, defaultValue) { Section = section, Key = key, Description = description };
                if (read.TryGetValue((section, key), out string text))
                    entry.BoxedValue = typeof(T) == typeof(bool) ? bool.Parse(text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                entries.Add(entry);
            }
            Save();
            return entry;
        }

        public IEnumerable<ConfigEntryBase> Entries => entries;

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                lines.Add("");
                foreach (var e in group)
                {
                    if (!string.IsNullOrEmpty(e.Description)) lines.Add("## " + e.Description);
                    lines.Add("# Setting type: " + e.DefaultValue.GetType().Name);
                    lines.Add("# Default value: " + Convert.ToString(e.DefaultValue, CultureInfo.InvariantCulture));
                    lines.Add(e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture));
                    lines.Add("");
                }
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }
}

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy of the object that stays out of the scene, as a prefab.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = UnityEngine.Object.Clone(g, null, false);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            public static readonly List<byte[]> banks = new List<byte[]>();
            public static uint Add(byte[] bank) { banks.Add(bank); return (uint)banks.Count; }
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => RoR2.Language.strings[key] = value;
    }

    /// <summary>Only the type is named by the plug-in.</summary>
    public static class DamageTypeAPI { }

    public static class Skins
    {
        /// <summary>A blank sprite: no icon is drawn here.</summary>
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left) => new Sprite { name = "skinIcon" };
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> registered = new HashSet<Type>();
        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => registered.Add(typeof(TMessage));
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }
    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}

/// <summary>Sends a message: it is written to bytes and, this process being the client too, read back into a new message of the registered type, which then receives it.</summary>
public static class NetMessageExtensions
{
    public static void Send(this INetMessage message, NetworkDestination destination)
    {
        Type type = message.GetType();
        if (!NetworkingAPI.registered.Contains(type)) throw new InvalidOperationException("Message type " + type.Name + " is not registered.");
        var writer = new NetworkWriter();
        message.Serialize(writer);
        var received = (INetMessage)Activator.CreateInstance(type);
        received.Deserialize(new NetworkReader(writer.ToArray()));
        received.OnReceived();
    }
}

namespace Stubs
{
    /// <summary>Runs a hook chain: the hook added last is called first, each with the next as its orig.</summary>
    internal static class Hooks
    {
        internal static TOrig Chain<TOrig, THook>(THook hooks, TOrig original, Func<THook, TOrig, TOrig> bind) where TOrig : Delegate where THook : Delegate
        {
            TOrig call = original;
            if (hooks != null) foreach (THook hook in hooks.GetInvocationList()) call = bind(hook, call);
            return call;
        }
    }
}

namespace On.RoR2.Orbs
{
    using Stubs;
    public static class DevilOrb
    {
        public delegate void orig_Begin(global::RoR2.Orbs.DevilOrb self);
        public delegate void hook_Begin(orig_Begin orig, global::RoR2.Orbs.DevilOrb self);
        public delegate void orig_OnArrival(global::RoR2.Orbs.DevilOrb self);
        public delegate void hook_OnArrival(orig_OnArrival orig, global::RoR2.Orbs.DevilOrb self);
        public static event hook_Begin Begin;
        public static event hook_OnArrival OnArrival;
        internal static void CallBegin(global::RoR2.Orbs.DevilOrb self) =>
            Hooks.Chain<orig_Begin, hook_Begin>(Begin, s => s.OriginalBegin(), (h, next) => s => h(next, s))(self);
        internal static void CallOnArrival(global::RoR2.Orbs.DevilOrb self) =>
            Hooks.Chain<orig_OnArrival, hook_OnArrival>(OnArrival, s => s.OriginalOnArrival(), (h, next) => s => h(next, s))(self);
        internal static void Reset() { Begin = null; OnArrival = null; }
    }
}

namespace On.RoR2
{
    using Stubs;
    public static class MapZone
    {
        public delegate void orig_TeleportBody(global::RoR2.MapZone self, global::RoR2.CharacterBody characterBody);
        public delegate void hook_TeleportBody(orig_TeleportBody orig, global::RoR2.MapZone self, global::RoR2.CharacterBody characterBody);
        public static event hook_TeleportBody TeleportBody;
        internal static void CallTeleportBody(global::RoR2.MapZone self, global::RoR2.CharacterBody body) =>
            Hooks.Chain<orig_TeleportBody, hook_TeleportBody>(TeleportBody, (s, b) => s.TeleportBodyOriginal(b), (h, next) => (s, b) => h(next, s, b))(self, body);
        internal static void Reset() => TeleportBody = null;
    }

    public static class TeleportHelper
    {
        public delegate void orig_TeleportBody_CharacterBody_Vector3(global::RoR2.CharacterBody body, Vector3 targetFootPosition);
        public delegate void hook_TeleportBody_CharacterBody_Vector3(orig_TeleportBody_CharacterBody_Vector3 orig, global::RoR2.CharacterBody body, Vector3 targetFootPosition);
        public static event hook_TeleportBody_CharacterBody_Vector3 TeleportBody_CharacterBody_Vector3;
        internal static void CallTeleportBody_CharacterBody_Vector3(global::RoR2.CharacterBody body, Vector3 position) =>
            Hooks.Chain<orig_TeleportBody_CharacterBody_Vector3, hook_TeleportBody_CharacterBody_Vector3>(TeleportBody_CharacterBody_Vector3,
                global::RoR2.TeleportHelper.TeleportBodyOriginal, (h, next) => (b, p) => h(next, b, p))(body, position);
        internal static void Reset() => TeleportBody_CharacterBody_Vector3 = null;
    }

    public static class SurvivorCatalog
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);
        public static event hook_Init Init;
        internal static void CallInit() => Hooks.Chain<orig_Init, hook_Init>(Init, global::RoR2.SurvivorCatalog.InitOriginal, (h, next) => () => h(next))();
        internal static void Reset() => Init = null;
    }

    public static class CharacterMotor
    {
        public delegate void orig_OnLeaveStableGround(global::RoR2.CharacterMotor self);
        public delegate void hook_OnLeaveStableGround(orig_OnLeaveStableGround orig, global::RoR2.CharacterMotor self);
        public delegate void orig_OnLanded(global::RoR2.CharacterMotor self);
        public delegate void hook_OnLanded(orig_OnLanded orig, global::RoR2.CharacterMotor self);
        public static event hook_OnLeaveStableGround OnLeaveStableGround;
        public static event hook_OnLanded OnLanded;
        internal static void CallOnLeaveStableGround(global::RoR2.CharacterMotor self) =>
            Hooks.Chain<orig_OnLeaveStableGround, hook_OnLeaveStableGround>(OnLeaveStableGround, s => s.OnLeaveStableGround(), (h, next) => s => h(next, s))(self);
        internal static void CallOnLanded(global::RoR2.CharacterMotor self) =>
            Hooks.Chain<orig_OnLanded, hook_OnLanded>(OnLanded, s => s.OnLanded(), (h, next) => s => h(next, s))(self);
        internal static void Reset() { OnLeaveStableGround = null; OnLanded = null; }
    }
}

namespace AncientScepter
{
    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        public static T instance;
        public global::RoR2.ItemDef itemDef;
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        public struct Replacement { public global::RoR2.Skills.SkillDef skillDef; public string bodyName; public global::RoR2.SkillSlot slot; public int variant; }
        public readonly List<Replacement> replacements = new List<Replacement>();
        public bool RegisterScepterSkill(global::RoR2.Skills.SkillDef replacingDef, string targetBodyName, global::RoR2.SkillSlot targetSlot, int targetVariant)
        {
            replacements.Add(new Replacement { skillDef = replacingDef, bodyName = targetBodyName, slot = targetSlot, variant = targetVariant });
            return true;
        }
    }

    /// <summary>The scepter mod: a body holding the item gets the registered skill on its slot while that slot has the replaced variant.</summary>
    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandardScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        private void Awake() => AncientScepterItem.instance = new AncientScepterItem { itemDef = new global::RoR2.ItemDef { name = "AncientScepter" } };

        private void FixedUpdate()
        {
            foreach (var body in Stubs.Host.Live<global::RoR2.CharacterBody>())
            {
                if (!body.inventory || body.inventory.GetItemCountEffective(AncientScepterItem.instance.itemDef) <= 0) continue;
                foreach (var r in AncientScepterItem.instance.replacements)
                {
                    global::RoR2.GenericSkill slot = body.skillLocator.GetSkill(r.slot);
                    if (body.bodyIndex == global::RoR2.BodyCatalog.FindBodyIndex(r.bodyName) && slot && slot.baseSkill == slot.skillFamily.variants[r.variant].skillDef)
                        slot.SetSkillOverride(this, r.skillDef, global::RoR2.GenericSkill.SkillOverridePriority.Upgrade);
                }
            }
        }
    }
}

namespace EmotesAPI
{
    public class BoneMapper : MonoBehaviour { }

    /// <summary>The emotes mod: imports an armature under a body's model and tells listeners when an emote starts.</summary>
    [BepInPlugin("com.weliveinasociety.CustomEmotesAPI", "Custom Emotes API", "1.0.0")]
    public class CustomEmotesAPI : BaseUnityPlugin
    {
        public delegate void AnimationChanged(string newAnimation, BoneMapper mapper);
        public static event AnimationChanged animChanged;
        public static readonly List<BoneMapper> importedMappers = new List<BoneMapper>();

        public static void ImportArmature(GameObject bodyPrefab, GameObject rigToAnimate, int meshPos = 0, bool hideMeshes = true)
        {
            Transform model = bodyPrefab.GetComponent<global::RoR2.ModelLocator>().modelTransform;
            GameObject rig = UnityEngine.Object.Instantiate(rigToAnimate, model, false);
            rig.name = rigToAnimate.name;
            importedMappers.Add(rig.AddComponent<BoneMapper>());
        }

        /// <summary>Plays an emote ("none" stops it) on the mapper: every listener hears of it.</summary>
        public static void PlayAnimation(string animationName, BoneMapper mapper) => animChanged?.Invoke(animationName, mapper);

        internal static void Reset() { animChanged = null; importedMappers.Clear(); }
    }
}
