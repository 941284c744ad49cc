// The host's part, as the game would play it: load the plug-in, build the content, print what was
// registered, spawn the player's body with an enemy in front and play the given inputs.
using System;
using System.IO;
using System.Linq;
using BansheeMod;
using RoR2;
using Stubs;
using UnityEngine;

BepInEx.Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Host.Start(typeof(BansheePlugin));
Console.WriteLine("Config: " + BansheePlugin.instance.Config.ConfigFilePath);

foreach (SurvivorDef survivor in SurvivorCatalog.survivorDefs)
{
    CharacterBody prefab = survivor.bodyPrefab.GetComponent<CharacterBody>();
    Console.WriteLine($"Survivor {survivor.bodyPrefab.name} ({RoR2.Language.GetString(survivor.displayNameToken)}), locked: {!Host.localUser.userProfile.HasSurvivorUnlocked(survivor)}");
    Console.WriteLine($"  damage {prefab.baseDamage} (+{prefab.levelDamage}/level), health {prefab.baseMaxHealth} (+{prefab.levelMaxHealth}/level), regen {prefab.baseRegen}, armor {prefab.baseArmor}, move speed {prefab.baseMoveSpeed}, jump power {prefab.baseJumpPower}, jumps {prefab.baseJumpCount}, attack speed {prefab.baseAttackSpeed}, crit {prefab.baseCrit}");
    foreach (GenericSkill slot in survivor.bodyPrefab.GetComponents<GenericSkill>())
        Console.WriteLine($"  {slot.skillName}: {string.Join(", ", slot.skillFamily.variants.Select(v => v.skillDef.skillName))}");
}

CharacterBody player = Host.SpawnPlayer("BansheeBody", Vector3.zero);
CharacterBody enemy = Host.SpawnBody("RoR2/Base/Lemurian/LemurianBody.prefab", new Vector3(0f, 0f, 4f), TeamIndex.Monster);
PlayerCharacterMasterController controller = player.master.GetComponent<PlayerCharacterMasterController>();
Host.Step(0.2f);
Print("spawned");

foreach (string input in args)
{
    // each input: its button pressed for one tick, then the body plays on: half a second after a
    // jump (to the top of it), 0.9 s after anything else (past the early exit of a swing)
    controller.primary = input == "primary";
    controller.secondary = input == "secondary";
    controller.utility = input == "utility";
    controller.special = input == "special";
    controller.jump = input == "jump" || input == "hover";
    Host.Step(Host.tick);
    controller.primary = controller.secondary = controller.utility = controller.special = controller.jump = false;
    Host.Step((input == "jump" ? 0.5f : 0.9f) - Host.tick);
    Print(input);
}

void Print(string label)
{
    SkillLocator skills = player.skillLocator;
    Console.WriteLine($"{label,-10} position {player.transform.position}  stocks primary {skills.primary.stock} secondary {skills.secondary.stock} utility {skills.utility.stock} special {skills.special.stock}  enemy health {enemy.healthComponent.health:0.##}/{enemy.healthComponent.fullHealth:0.##}");
}
