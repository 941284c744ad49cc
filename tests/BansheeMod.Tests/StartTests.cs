/*
 * Starts the game once and inspects the single loaded content pack for what the mod registers. It
 * checks the body prefab's state machines, survivor, display and master prefabs, the skill names
 * in each slot, and counts of states, projectiles and sounds.
 */
using System.IO;
using System.Linq;
using BansheeMod.BansheeCharacter.SkillStates;
using EntityStates;
using RoR2;
using RoR2.ContentManagement;
using Xunit;

namespace BansheeMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartHandsTheContentPackToTheGame()
        {
            Game.Start();
            ContentPack pack = Assert.Single(ContentManager.allLoadedContentPacks);

            var body = Assert.Single(pack.bodyPrefabs);
            Assert.Equal("BansheeBody", body.name);
            var machines = body.GetComponents<EntityStateMachine>();
            // Order matters: BodyState and the Dash lookup in SkillTests use these names, and
            // index 0 is taken to be "Body".
            Assert.Equal(new[] { "Body", "Weapon", "Weapon2", "Dash", "Umbrella" }, machines.Select(m => m.customName));
            Assert.Equal(typeof(MainState), machines[0].mainStateType.stateType);
            Assert.Equal(typeof(SpawnTeleporterState), machines[0].initialStateType.stateType);

            SurvivorDef survivor = Assert.Single(pack.survivorDefs);
            Assert.Same(body, survivor.bodyPrefab);
            Assert.Equal("BansheeDisplay", survivor.displayPrefab.name);
            Assert.Equal("BansheeMonsterMaster", Assert.Single(pack.masterPrefabs).name);

            SkillLocator skills = body.GetComponent<SkillLocator>();
            // Reads the skillName of every variant in a slot, in family order.
            string[] Names(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillName).ToArray();
            Assert.Equal(new[] { "CYRAVIO_BANSHEE_PASSIVE_NAME" }, Names(body.GetComponent<BansheeMod.BansheeCharacter.Components.BansheePassive>().passiveSkillSlot));
            Assert.Equal(new[] { "ATKUmbrella", "THRSTUmbrella" }, Names(skills.primary));
            Assert.Equal(new[] { "DiveBomb" }, Names(skills.secondary));
            Assert.Equal(new[] { "HDNThrusters", "EXPThruster" }, Names(skills.utility));
            Assert.Equal(new[] { "CALGrenade" }, Names(skills.special));

            // Exact counts: 11 entity state types, 4 projectile prefabs and one network sound
            // event.
            Assert.Equal(11, pack.entityStateTypes.Length);
            Assert.Contains("BansheeDivebombExplosion", pack.effectDefs.Select(e => e.prefab.name));
            Assert.Equal(4, pack.projectilePrefabs.Length);
            Assert.Equal("Play_merc_sword_impact", Assert.Single(pack.networkSoundEventDefs).eventName);
        }
    }
}
