// Stand-in for the game and its mod loader around this plug-in: the chainloader, the content build,
// the scene with its engine loop, the local player, spawning, and the game's events. Lets the example
// and the tests do what the game does. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Orbs;
using UnityEngine;

namespace Stubs
{
    public static class Host
    {
        private static readonly List<GameObject> roots = new List<GameObject>();
        public static readonly List<BaseUnityPlugin> plugins = new List<BaseUnityPlugin>();
        public static LocalUser localUser;
        public const float tick = 0.02f;

        internal static void Register(GameObject root) => roots.Add(root);

        public static IEnumerable<GameObject> SceneObjects()
        {
            roots.RemoveAll(r => !r || !r.sceneRoot);
            return roots.ToList();
        }

        /// <summary>The live, active components of the scene of that type.</summary>
        public static IEnumerable<T> Live<T>() => SceneObjects().Where(r => r.activeSelf).SelectMany(r => r.GetComponentsInChildren<T>());

        /// <summary>
        /// Starts a fresh game: the chainloader finds and creates each plug-in (all are listed first, as
        /// the loader discovers them), the content packs are collected and the catalogs built, then the
        /// survivor catalog starts and the achievements are installed for the one local user.
        /// </summary>
        public static void Start(params Type[] pluginTypes)
        {
            Reset();
            foreach (Type type in pluginTypes)
            {
                var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Location = type.Assembly.Location };
            }
            foreach (Type type in pluginTypes)
                plugins.Add((BaseUnityPlugin)new GameObject(type.Name).AddComponent(type));
            ContentManager.Load();
            BodyCatalog.Init();
            NetworkSoundEventCatalog.Init();
            SurvivorCatalog.Init();
            AchievementManager.Install(pluginTypes.Select(t => t.Assembly).Distinct(), localUser);
        }

        private static void Reset()
        {
            roots.Clear();
            plugins.Clear();
            Chainloader.PluginInfos.Clear();
            ContentManager.Reset();
            On.RoR2.Orbs.DevilOrb.Reset(); On.RoR2.MapZone.Reset(); On.RoR2.TeleportHelper.Reset();
            On.RoR2.SurvivorCatalog.Reset(); On.RoR2.CharacterMotor.Reset();
            RoR2.Run.Reset(); Stage.Reset(); TeleporterInteraction.Reset();
            EmotesAPI.CustomEmotesAPI.Reset();
            AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance = null;
            R2API.Networking.NetworkingAPI.registered.Clear();
            OrbManager.instance.orbs.Clear();
            UnityEngine.Networking.NetworkIdentity.Reset();
            Time.time = Time.fixedTime = 0f;
            localUser = new LocalUser();
            LocalUserManager.localUsers.Clear();
            LocalUserManager.localUsers.Add(localUser);
            NetworkUser.localPlayers.Clear();
            NetworkUser.localPlayers.Add(localUser.currentNetworkUser = new NetworkUser { localUser = localUser });
        }

        /// <summary>Spawns the local player's body from its registered prefab, with a master and an inventory.</summary>
        public static CharacterBody SpawnPlayer(string bodyName, Vector3 position)
        {
            var master = new GameObject("PlayerMaster");
            master.AddComponent<Inventory>();
            var controller = master.AddComponent<PlayerCharacterMasterController>();
            var characterMaster = master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            characterMaster.teamIndex = TeamIndex.Player;
            CharacterBody body = characterMaster.SpawnBody(position, Quaternion.identity);
            body.isPlayerControlled = true;
            localUser.cachedBody = body;
            return body;
        }

        /// <summary>Spawns a body of the named prefab (from the content packs or the game's assets) on a team, without a master.</summary>
        public static CharacterBody SpawnBody(string bodyKey, Vector3 position, TeamIndex team)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(bodyKey) ?? AssetFile.Game.Load<GameObject>(bodyKey);
            GameObject bodyObject = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            bodyObject.GetComponent<TeamComponent>().teamIndex = team;
            return bodyObject.GetComponent<CharacterBody>();
        }

        /// <summary>Spawns the registered master of that name and its body, on the monster team.</summary>
        public static CharacterMaster SpawnMaster(string masterName, Vector3 position)
        {
            CharacterMaster master = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab(masterName)).GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Monster;
            master.SpawnBody(position, Quaternion.identity);
            return master;
        }

        /// <summary>Runs the engine loop for that long: Start where due, then FixedUpdate, the orbs, Update and LateUpdate each tick.</summary>
        public static void Step(float seconds)
        {
            int ticks = Math.Max(1, (int)Math.Round(seconds / tick));
            for (int i = 0; i < ticks; i++)
            {
                Time.deltaTime = Time.fixedDeltaTime = tick;
                foreach (var c in Live<PlayerCharacterMasterController>().ToList()) c.PushInputs();
                foreach (var b in Live<Behaviour>().ToList()) if (b && !b.started && b.enabled) { b.started = true; b.Message("Start"); }
                Run("FixedUpdate");
                OrbManager.instance.FixedUpdate(tick);
                Run("Update");
                Run("LateUpdate");
                Time.time += tick;
                Time.fixedTime += tick;
            }
        }

        private static void Run(string message)
        {
            foreach (var b in Live<Behaviour>().ToList()) if (b && b.enabled && b.started && b.gameObject.activeInHierarchy) b.Message(message);
        }

        public static void StartStage() => Stage.RaiseStart(new Stage());
        public static void ChargeTeleporter() => TeleporterInteraction.RaiseCharged(new TeleporterInteraction());
        public static void EndRun(bool win, DifficultyIndex difficulty) =>
            RoR2.Run.RaiseGameOver(new RoR2.Run { selectedDifficulty = difficulty }, new RunReport { gameEnding = new GameEndingDef { isWin = win } });
        public static void OutOfBounds(CharacterBody body) => new GameObject("MapZone").AddComponent<MapZone>().TeleportBody(body);
    }
}

namespace RoR2
{
    /// <summary>The local player's controller: the buttons held, the move input and the aim, pushed to the body each tick.</summary>
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        [NonSerialized] public bool primary, secondary, utility, special, jump, sprint;
        [NonSerialized] public Vector3 moveVector;
        [NonSerialized] public Vector3 aimDirection = Vector3.forward;

        internal void PushInputs()
        {
            CharacterBody body = GetComponent<CharacterMaster>().GetBody();
            if (!body) return;
            InputBankTest input = body.inputBank;
            input.skill1.PushState(primary); input.skill2.PushState(secondary);
            input.skill3.PushState(utility); input.skill4.PushState(special);
            input.jump.PushState(jump); input.sprint.PushState(sprint);
            input.moveVector = moveVector;
            input.aimDirection = aimDirection;
        }
    }
}
