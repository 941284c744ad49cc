/*
 * Plays the skills through button presses and checks damage, movement, layers and hover states.
 * Primary combos run by repeated Press calls, and hover is driven by jump presses and read from
 * the state machine named "Umbrella". Totals are exact because Game.Spawn sets crit to zero.
 */
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.SkillStates;
using EntityStates;
using RoR2;
using Stubs;
using UnityEngine;
using Xunit;

namespace BansheeMod.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// Finds the body's state machine by the custom name it was given.
        /// </summary>
        private static EntityStateMachine Machine(CharacterBody body, string name) => EntityStateMachine.FindByCustomName(body.gameObject, name);

        [Fact]
        public void AtkUmbrellaSwingsTwiceThenDashesThroughTheEnemyAndSendsAWisp()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn();
            Game.Press(input, Game.Primary, 0.9f);
            // The asserted totals give hits of 30, 30, 36 and then 24 from the wisp; at the
            // default base damage of 12 these are 2.5, 2.5, 3 and 2 times it.
            Assert.Equal(30f, Game.Missing(enemy), 3);
            Game.Press(input, Game.Primary, 0.9f);
            Assert.Equal(60f, Game.Missing(enemy), 3);
            Game.Press(input, Game.Primary, 0.9f);
            Assert.Equal(96f, Game.Missing(enemy), 3);
            // The third swing's dash carries the player past the enemy's z.
            Assert.True(player.transform.position.z > enemy.transform.position.z);
            // During the dash the player is on its team's fake layer, and back on layer 0 once the
            // wisp has landed.
            Assert.Equal(LayerIndex.GetAppropriateFakeLayerForTeam(TeamIndex.Player).intVal, player.gameObject.layer);
            Host.Step(1.5f);
            Assert.Equal(120f, Game.Missing(enemy), 3);
            Assert.Equal(0, player.gameObject.layer);
        }

        [Fact]
        public void ThrstUmbrellaThirdSwingLiftsStraightUp()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn(2f);
            // Variant 1 of the primary family is the thrust skill, set before the first swing.
            player.skillLocator.primary.SetBaseSkill(player.skillLocator.primary.skillFamily.variants[1].skillDef);
            Game.Press(input, Game.Primary, 0.9f);
            Game.Press(input, Game.Primary, 0.9f);
            Game.Press(input, Game.Primary, 0.9f);
            // The damage matches the first primary, but the third swing moves up, not forward: y
            // above 3 with z still 0.
            Assert.Equal(96f, Game.Missing(enemy), 3);
            Assert.True(player.transform.position.y > 3f);
            Assert.Equal(0f, player.transform.position.z, 3);
        }

        [Fact]
        public void ASwingResetsToTheFirstAfterTheGraceTime()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn();
            // Waiting 1.5 s passes the grace time, so the next press starts the combo over and no
            // third-swing dash comes.
            Game.Press(input, Game.Primary, 1.5f);
            Game.Press(input, Game.Primary, 0.9f);
            Assert.Equal(60f, Game.Missing(enemy), 3);
            Assert.Equal(0f, player.transform.position.z, 3);
        }

        [Fact]
        public void HoverEasesTheFallWithThrustersAndLandingEndsIt()
        {
            Game.Start();
            var (player, _, input) = Game.Spawn(30f);
            var thrusters = player.GetComponent<BansheeComponent>();
            Assert.False(thrusters.GetThrustersEnabled());
            Game.Press(input, Game.Jump, 0.5f);
            // The second jump press starts the hover.
            Game.Press(input, Game.Jump, 0.4f);
            Assert.IsType<UmbrellaOn>(Machine(player, "Umbrella").state);
            // While hovering, the fall is held at 1 m/s.
            Assert.Equal(-1f, player.characterMotor.velocity.y, 2);
            Assert.True(thrusters.GetThrustersEnabled());
            // Eight seconds is long enough to land, and landing ends the hover and turns the
            // thrusters off.
            Host.Step(8f);
            Assert.True(player.characterMotor.isGrounded);
            Assert.IsType<Idle>(Machine(player, "Umbrella").state);
            Assert.False(thrusters.GetThrustersEnabled());

            CharacterBody other = Host.SpawnBody("BansheeBody", new Vector3(5f, 0f, 0f), TeamIndex.Player);
            Host.Step(Host.tick);
            Transform thrusterModel = other.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("ThrusterModel");
            // A second Banshee body, spawned on its own, carries its light at the thruster model's
            // own position.
            Assert.Equal(thrusterModel.position, thrusterModel.GetComponentInChildren<Light>(true).transform.position);
        }

        [Fact]
        public void HoverTogglesOffOnASecondPressOrLastsWhileHeldWithoutToggle()
        {
            Game.Start();
            var (player, _, input) = Game.Spawn(30f);
            Game.Press(input, Game.Jump, 0.5f);
            Game.Press(input, Game.Jump, 0.2f);
            // With toggling on, which the profile starts with, the third press turns the hover
            // off.
            Game.Press(input, Game.Jump, 0.1f);
            Assert.IsType<Idle>(Machine(player, "Umbrella").state);

            // With toggling off, the hover lasts only while jump is held.
            Host.localUser.userProfile.toggleArtificerHover = false;
            // Two seconds lets the body land before the next jump.
            Host.Step(2f);
            Game.Press(input, Game.Jump, 0.5f);
            input.jump = true;
            Host.Step(0.5f);
            Assert.IsType<UmbrellaOn>(Machine(player, "Umbrella").state);
            // Letting go of jump ends the hover within 0.1 s.
            input.jump = false;
            Host.Step(0.1f);
            Assert.IsType<Idle>(Machine(player, "Umbrella").state);
        }
    }
}
