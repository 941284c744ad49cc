/*
 * Checks how the character is put together: its skin's renderers, the monster master, the emotes
 * skeleton, the out-of-bounds teleport during a dive, and its camera params and item displays.
 * Each test starts the host fresh and spawns through Game.
 */
using System.Linq;
using BansheeMod.BansheeCharacter.SkillStates;
using EmotesAPI;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

namespace BansheeMod.Tests
{
    public class PartsTests
    {

        [Fact]
        public void TheDefaultSkinGivesTheFiveRenderersTheirMaterialsAndMeshes()
        {
            Game.Start();
            var (player, _, _) = Game.Spawn();
            CharacterModel model = player.modelLocator.modelTransform.GetComponent<CharacterModel>();
            // The three checks read the same five renderer infos in the same order, so material,
            // mesh and renderer name line up by index.
            Assert.Equal(new[] { "matBanshee", "matUmbrella", "matThruster", "matGrenade", "matGlass" }, model.baseRendererInfos.Select(i => i.renderer.sharedMaterial.name));
            Assert.Equal(new[] { "BansheeBody", "Umbrella", "Thrusters", "Grenade", "GrenadeGlass" }, model.baseRendererInfos.Select(i => ((SkinnedMeshRenderer)i.renderer).sharedMesh.name));
            Assert.Equal(new[] { "Model", "UmbrellaModel", "ThrusterModel", "GrenadeModel", "GlassModel" }, model.baseRendererInfos.Select(i => i.renderer.name));
        }

        [Fact]
        public void TheMonsterMasterSpawnsTheBodyThatUsesItsSkillsOnAnEnemy()
        {
            Game.Start();
            CharacterMaster master = Host.SpawnMaster("BansheeMonsterMaster", Vector3.zero);
            // The target is on the Player team, so it is an enemy to the monster.
            CharacterBody target = Host.SpawnBody("RoR2/Base/Lemurian/LemurianBody.prefab", new Vector3(0f, 0f, 3f), TeamIndex.Player);
            Assert.Equal("BansheeBody", BodyCatalog.bodyPrefabs[(int)master.GetBody().bodyIndex].name);
            // Four seconds lets the master's body act on the target; any lost health shows that a
            // skill hit it.
            Host.Step(4f);
            Assert.True(Game.Missing(target) > 0f);
        }

        [Fact]
        public void WithTheEmotesModAnEmoteHidesTheUmbrellaAndNoneShowsIt()
        {
            // Passing the emotes plug-in type loads it next to the Banshee plug-in; without it no
            // skeleton is added.
            Game.Start(null, typeof(CustomEmotesAPI));
            var (player, _, _) = Game.Spawn();
            Transform model = player.modelLocator.modelTransform;
            BoneMapper mapper = model.GetComponentInChildren<BoneMapper>();
            Assert.Equal("banshee_emoteskeleton", mapper.name);
            CustomEmotesAPI.PlayAnimation("Dance", mapper);
            // Playing an emote hides the umbrella's model object, and the "none" animation makes
            // it active again.
            Assert.False(model.GetComponent<ChildLocator>().FindChild("UmbrellaModel").gameObject.activeSelf);
            CustomEmotesAPI.PlayAnimation("none", mapper);
            Assert.True(model.GetComponent<ChildLocator>().FindChild("UmbrellaModel").gameObject.activeSelf);
        }

        [Fact]
        public void WithoutTheEmotesModNoArmatureIsImported()
        {
            Game.Start();
            var (player, _, _) = Game.Spawn();
            Assert.Null(player.modelLocator.modelTransform.GetComponentInChildren<BoneMapper>());
        }

        [Fact]
        public void OutOfBoundsDuringADiveEndsItAndTheTeleportLandsOneHigher()
        {
            Game.Start();
            var (player, _, input) = Game.Spawn(30f);
            // Two stocks so the dive can start straight after the jump.
            player.skillLocator.secondary.stock = 2;
            Game.Press(input, Game.Jump, 0.3f);
            Game.Press(input, Game.Secondary, 0.3f);
            Host.OutOfBounds(player);
            // During the dive the teleport leaves the body at a height of 6.
            Assert.Equal(6f, player.transform.position.y, 3);
            Host.Step(0.4f);
            // After 0.4 s the body machine is back in its main state, so the dive has ended.
            Assert.IsType<MainState>(EntityStateMachine.FindByCustomName(player.gameObject, "Body").state);

            Host.OutOfBounds(player);
            // Outside a dive the same teleport gives 5, one unit below the dive case.
            Assert.Equal(5f, player.transform.position.y, 3);
        }

        [Fact]
        public void TheBodyUsesTheDefaultCameraParamsAndTheModelCarriesTheItemDisplays()
        {
            Game.Start();
            var (player, _, _) = Game.Spawn();
            Assert.Equal("ccpBansheeDefault", player.GetComponent<CameraTargetParams>().cameraParams.name);
            Assert.Equal("idrsBansheeBody", player.modelLocator.modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet.name);
        }
    }
}
