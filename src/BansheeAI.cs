/*
 * Builds a monster master prefab for a given body. An empty object is cloned under masterName and
 * given a CharacterMaster aimed at the body, an inventory and a BaseAI. Five skill drivers are
 * then added, and the prefab is queued with the plug-in's content.
 */
using BansheeMod.Modules;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;

namespace BansheeMod.BansheeCharacter
{
    /// <summary>The monster master: it spawns the body and drives it with the skill drivers below, the first fitting one each step.</summary>
    internal static class BansheeAI
    {
        internal static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = PrefabAPI.InstantiateClone(new GameObject(), masterName, true);
            master.AddComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            master.AddComponent<Inventory>();
            master.AddComponent<BaseAI>();

            // The order of these calls is the drivers' priority. For a target 8 units away with
            // the grenade and dive on cooldown, Thrust fails its 12 minimum and Swing its 6
            // maximum, so Chase moves the body in.
            AddDriver(master, "ThrowGrenade", SkillSlot.Special, 0f, 40f, AISkillDriver.MovementType.StrafeMovetarget);
            AddDriver(master, "DiveBomb", SkillSlot.Secondary, 0f, 20f, AISkillDriver.MovementType.ChaseMoveTarget);
            AddDriver(master, "Thrust", SkillSlot.Utility, 12f, 40f, AISkillDriver.MovementType.ChaseMoveTarget);
            AddDriver(master, "Swing", SkillSlot.Primary, 0f, 6f, AISkillDriver.MovementType.ChaseMoveTarget);
            // With no skill slot and an infinite range, Chase takes every case the four drivers
            // above turn down.
            AddDriver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity, AISkillDriver.MovementType.ChaseMoveTarget);

            // This only adds the master to ContentPacks.masterPrefabs, so it reaches the game only
            // if Init runs before ContentPacks hands its lists to the content pack.
            Modules.Content.AddMasterPrefab(master);
        }

        private static void AddDriver(GameObject master, string customName, SkillSlot skillSlot, float minDistance, float maxDistance, AISkillDriver.MovementType movementType)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = customName;
            driver.skillSlot = skillSlot;
            // Only the four skill drivers wait for their skill's cooldown. Chase can always be
            // picked.
            driver.requireSkillReady = skillSlot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.movementType = movementType;
        }
    }
}
