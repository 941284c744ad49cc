/*
 * Shared helpers for the tests: Start gives each run an empty config folder and loads the plug-in,
 * Spawn places a player and an enemy and steps past the spawn state, and Press drives the player's
 * buttons. The tests run one after another because the host, the plug-in instance and the
 * unlockable are static and shared. Start has to run before Spawn.
 */
using System;
using System.IO;
using System.Linq;
using BansheeMod;
using BansheeMod.BansheeCharacter.Content;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BansheeMod.Tests
{
    /// <summary>Starts the game with the plug-in as the loader would, from a fresh config folder.</summary>
    internal static class Game
    {
        internal static string Start(string configText = null, params Type[] otherPlugins)
        {
            // A new GUID folder per call, so no config left by an earlier test is read.
            string folder = Path.Combine(Path.GetTempPath(), "banshee-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            BepInEx.Paths.ConfigPath = folder;
            // The file is named after the plug-in's id and written before the host starts, so the
            // plug-in loads these values instead of writing its defaults.
            if (configText != null) File.WriteAllText(Path.Combine(folder, BansheePlugin.MODUID + ".cfg"), configText);
            // Static, so without this reset a def from an earlier Start in the same process would
            // carry over.
            BansheeUnlockables.characterUnlockableDef = null;
            // The other plug-ins come first in the array and the Banshee plug-in last.
            Host.Start(otherPlugins.Append(typeof(BansheePlugin)).ToArray());
            return folder;
        }

        /// <summary>The player's body on the ground with no crit, an enemy 4 m in front, after the spawn state.</summary>
        internal static (CharacterBody player, CharacterBody enemy, PlayerCharacterMasterController input) Spawn(float enemyDistance = 4f)
        {
            CharacterBody player = Host.SpawnPlayer("BansheeBody", Vector3.zero);
            CharacterBody enemy = Host.SpawnBody("RoR2/Base/Lemurian/LemurianBody.prefab", new Vector3(0f, 0f, enemyDistance), TeamIndex.Monster);
            // 0.2 s takes the body past its spawn state, so the first press acts at once.
            Host.Step(0.2f);
            // No crits, so each hit deals its plain damage and the tests can expect exact totals.
            player.crit = 0f;
            return (player, enemy, player.master.GetComponent<PlayerCharacterMasterController>());
        }

        internal static void Primary(PlayerCharacterMasterController input, bool down) => input.primary = down;
        internal static void Secondary(PlayerCharacterMasterController input, bool down) => input.secondary = down;
        internal static void Utility(PlayerCharacterMasterController input, bool down) => input.utility = down;
        internal static void Special(PlayerCharacterMasterController input, bool down) => input.special = down;
        internal static void Jump(PlayerCharacterMasterController input, bool down) => input.jump = down;

        /// <summary>Presses a button for one tick, then plays on until the time is up.</summary>
        internal static void Press(PlayerCharacterMasterController input, Action<PlayerCharacterMasterController, bool> button, float seconds)
        {
            // The button is down for exactly one tick; with seconds 0.5 the host then runs 0.5
            // minus one tick more, so the whole call takes 0.5 s.
            button(input, true);
            Host.Step(Host.tick);
            button(input, false);
            // If seconds is one tick or less, only the one held tick runs.
            if (seconds > Host.tick) Host.Step(seconds - Host.tick);
        }

        /// <summary>
        /// Damage taken so far, as full health minus current health.
        /// </summary>
        internal static float Missing(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;
    }
}
