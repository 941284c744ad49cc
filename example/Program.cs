// The host's part, as the game would play it: load the plug-in, build the content, print what was
// registered, spawn the player's body with an enemy in front and play the given inputs. Options
// before them ("+scepter", "+emotes") install those mods beside the plug-in.
using System;
using System.IO;
using System.Linq;
using BansheeMod;
using RoR2;
using Stubs;
using UnityEngine;

BepInEx.Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Host.Start(new[] { ("+scepter", typeof(AncientScepter.AncientScepterMain)), ("+emotes", typeof(EmotesAPI.CustomEmotesAPI)) }
    .Where(mod => args.Contains(mod.Item1)).Select(mod => mod.Item2).Append(typeof(BansheePlugin)).ToArray());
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

foreach (string input in args.Where(a => !a.StartsWith("+")))
{
    // a skill's name: the loadout screen's choice for its slot; these and the game's events take no time
    var (chosen, skill) = player.GetComponents<GenericSkill>().SelectMany(s => s.skillFamily.variants.Select(v => (s, v.skillDef))).FirstOrDefault(c => c.skillDef.skillName == input);
    if (chosen) chosen.SetBaseSkill(skill);
    EmotesAPI.BoneMapper mapper = player.modelLocator.modelTransform.GetComponentInChildren<EmotesAPI.BoneMapper>();
    switch (input)
    {
        case "scepter" when AncientScepter.AncientScepterItem.instance != null: player.inventory.GiveItem(AncientScepter.AncientScepterItem.instance.itemDef); break;
        case "emote" when mapper: EmotesAPI.CustomEmotesAPI.PlayAnimation("Dance", mapper); break;
        case "stop" when mapper: EmotesAPI.CustomEmotesAPI.PlayAnimation("none", mapper); break;
        case "teleporter": Host.ChargeTeleporter(); break;
        case "stage": Host.StartStage(); break;
        case "win": Host.EndRun(true, DifficultyIndex.Hard); break;
        case "fall": Host.OutOfBounds(player); break;
        case "monster": Host.SpawnMaster("BansheeMonsterMaster", player.transform.position + Vector3.forward * 10f); break;
        default: if (!chosen) Play(input); break;
    }
    Print(input);
}

void Play(string input)
{
    // the input's button pressed for one tick, then the body plays on: half a second after a jump
    // (to the top of it), 0.3 s after secondary (in the dive's wind-up), 0.9 s after anything else
    // (past the early exit of a swing)
    controller.primary = input == "primary";
    controller.secondary = input == "secondary";
    controller.utility = input == "utility";
    controller.special = input == "special";
    controller.jump = input == "jump" || input == "hover";
    Host.Step(Host.tick);
    controller.primary = controller.secondary = controller.utility = controller.special = controller.jump = false;
    Host.Step((input == "jump" ? 0.5f : input == "secondary" ? 0.3f : 0.9f) - Host.tick);
}

void Print(string label)
{
    SkillLocator skills = player.skillLocator;
    UserProfile profile = Host.localUser.userProfile;
    bool umbrella = player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("UmbrellaModel").gameObject.activeSelf;
    Console.WriteLine($"{label,-13} position {player.transform.position}  health {player.healthComponent.health:0.##}  skills {string.Join(", ", new[] { skills.primary, skills.secondary, skills.utility, skills.special }.Select(s => $"{s.skillDef.skillName} {s.stock}"))}"
        + $"  umbrella {(umbrella ? "shown" : "hidden")}  projectiles {Host.Live<RoR2.Projectile.ProjectileController>().Count()}  enemy health {enemy.healthComponent.health:0.##}/{enemy.healthComponent.fullHealth:0.##}"
        + $"  achievements [{string.Join(", ", profile.achievements)}] unlocked {profile.HasSurvivorUnlocked(SurvivorCatalog.survivorDefs.First())}");
}
