/*
 * Drives each of the Banshee's skill slots through a simulated match and checks damage, stock,
 * buffs and entity states. Every test begins with Game.Start, takes a player, an enemy and an
 * input bank from Game.Spawn, then holds buttons with Game.Press and advances time with Host.Step,
 * so each assertion is tied to elapsed seconds. Damage is read as the health Game.Missing reports
 * for a body, and states are read from the player's named state machines. The grenade tests share
 * two helpers: Landed waits for fuses to exist, and Enemy places more Lemurians around them.
 */
using System.Linq;
using BansheeMod.BansheeCharacter;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.SkillStates;
using R2API.Networking;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using Stubs;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace BansheeMod.Tests
{
    public class SkillTests
    {
        /// <summary>
        /// Looks up the machine named "Body", the first of the five machines StartTests expects on
        /// the body prefab, and returns whatever state it is running.
        /// </summary>
        private static EntityStates.EntityState BodyState(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body").state;

        [Fact]
        public void WhileHoveringWithATargetThePrimaryFiresAWispThatAddsADiveBombStock()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn(10f);
            // Two jump presses in a row, the first held longer, put the player in the air before
            // the primary is checked for the wisp skill.
            Game.Press(input, Game.Jump, 0.5f);
            Game.Press(input, Game.Jump, 0.3f);
            Assert.Same(BansheeSurvivor.fireOrbSkillDef, player.skillLocator.primary.skillDef);
            Game.Press(input, Game.Primary, 1f);
            // One wisp costs the enemy 24 health and adds exactly one secondary stock.
            Assert.Equal(24f, Game.Missing(enemy), 3);
            Assert.Equal(1, player.skillLocator.secondary.stock);

            // A DevilOrb added directly with damageValue 10 raises the loss from 24 to 34, so the
            // orb's damage arrives as given.
            OrbManager.instance.AddOrb(new DevilOrb { origin = player.transform.position, target = enemy.GetComponentInChildren<HurtBox>(), damageValue = 10f });
            Host.Step(1f);
            Assert.Equal(34f, Game.Missing(enemy), 3);
        }

        [Fact]
        public void TheWispSkillNeedsATrackedTargetAndTheStockMessageStopsAtTheMaximum()
        {
            Game.Start();
            var (player, _, _) = Game.Spawn(10f);
            GenericSkill primary = player.skillLocator.primary;
            // The wisp skill is forced onto the primary at Contextual priority with no tracked
            // target, so the CanExecute check below must be refused.
            primary.SetSkillOverride(this, BansheeSurvivor.fireOrbSkillDef, GenericSkill.SkillOverridePriority.Contextual);
            Assert.False(primary.CanExecute());

            GenericSkill secondary = player.skillLocator.secondary;
            // Starting at 9 and sending the message twice, the first send reaches 10 and the
            // second must leave it there.
            secondary.stock = 9;
            NetworkInstanceId id = player.GetComponent<NetworkIdentity>().netId;
            new SyncSecondaryStock(id).Send(NetworkDestination.Clients);
            new SyncSecondaryStock(id).Send(NetworkDestination.Clients);
            Assert.Equal(10, secondary.stock);
        }

        [Fact]
        public void DiveBombIsRefusedOnTheGroundAndWithoutStock()
        {
            Game.Start();
            var (player, _, input) = Game.Spawn(10f);
            player.skillLocator.secondary.stock = 3;
            // With stock 3 but still on the ground, the press must leave the body in MainState.
            Game.Press(input, Game.Secondary, 0.2f);
            Assert.IsType<MainState>(BodyState(player));
            player.skillLocator.secondary.stock = 0;
            // Airborne now, but with stock 0 the dive is refused again.
            Game.Press(input, Game.Jump, 0.2f);
            Game.Press(input, Game.Secondary, 0.2f);
            Assert.IsType<MainState>(BodyState(player));
        }

        [Fact]
        public void DiveBombBlastsFromStockAndDropStunsAndSpendsAllStockThenWaitsItsGate()
        {
            Game.Start();
            var (player, near, input) = Game.Spawn(7.5f);
            CharacterBody far = Host.SpawnBody("RoR2/Base/Lemurian/LemurianBody.prefab", new Vector3(0f, 0f, -9f), TeamIndex.Monster);
            // Aiming straight down with 3 stock; the jump lifts the player and the drop height is
            // sampled once Divebomb has begun.
            input.aimDirection = Vector3.down;
            player.skillLocator.secondary.stock = 3;
            Game.Press(input, Game.Jump, 0.3f);
            Game.Press(input, Game.Secondary, 0.58f);
            Assert.IsType<Divebomb>(BodyState(player));
            float drop = player.transform.position.y;
            Host.Step(0.5f);

            // The expected damage is 12 × stock 3 × (2.5 + height / 100), with a tolerance of ±0.5
            // on the height; a drop of 10 gives 36 × 2.6 = 93.6.
            Assert.InRange(Game.Missing(near), 12f * 3f * (2.5f + (drop - 0.5f) / 100f), 12f * 3f * (2.5f + (drop + 0.5f) / 100f));
            // The Lemurian placed 9 units back stays untouched, so the blast has a limited reach.
            Assert.Equal(0f, Game.Missing(far));
            Assert.Equal(DamageType.Stun1s, near.healthComponent.lastDamage.damageType.damageType);
            Assert.Equal(DamageSource.Secondary, near.healthComponent.lastDamage.damageType.damageSource);
            // A single blast empties the whole stock, not just one charge.
            Assert.Equal(0, player.skillLocator.secondary.stock);
            Assert.IsType<MainState>(BodyState(player));
            Assert.Equal("matCryoCanisterSphere", Divebomb.diveBombEffect.transform.Find("AreaIndicator").GetComponent<ParticleSystemRenderer>().sharedMaterial.name);
            Assert.Equal("matNullifierStarTrail", Divebomb.diveBombEffect.transform.Find("Ring").GetComponent<ParticleSystemRenderer>().sharedMaterial.name);

            // Right after a dive, one stock and a fresh jump are still refused; the same press is
            // accepted after 5 seconds pass.
            player.skillLocator.secondary.stock = 1;
            Game.Press(input, Game.Jump, 0.2f);
            Game.Press(input, Game.Secondary, 0.1f);
            Assert.IsType<MainState>(BodyState(player));
            Host.Step(5f);
            Game.Press(input, Game.Jump, 0.2f);
            Game.Press(input, Game.Secondary, 0.1f);
            Assert.IsType<Divebomb>(BodyState(player));
            // Cutting Divebomb short with Idle and stepping one tick checks that leaving the state
            // early leaves no object named with the HuntressArrowRainIndicator prefix in the
            // scene.
            BodyState(player).outer.SetNextState(new EntityStates.Idle());
            Host.Step(Host.tick);
            Assert.DoesNotContain(Host.SceneObjects(), o => o.name.StartsWith("HuntressArrowRainIndicator"));
        }

        [Fact]
        public void ThrusterDashesAtFourTimesMoveSpeedInvincibleWithTheWispOnThePrimary()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn(10f);
            input.moveVector = Vector3.forward;
            // A single-tick utility press on forward input must already give a forward velocity of
            // 28.
            Game.Press(input, Game.Utility, Host.tick);
            Assert.Equal(28f, player.characterMotor.velocity.z, 3);
            Assert.True(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.Same(BansheeSurvivor.fireOrbSkillDef, player.skillLocator.primary.skillDef);
            Assert.True(player.GetComponent<BansheeComponent>().GetThrustersEnabled());
            Assert.Equal(1, player.skillLocator.utility.stock);
            // A 50-damage hit during the dash leaves health full because of HiddenInvincibility.
            player.healthComponent.TakeDamage(new DamageInfo { damage = 50f });
            Assert.Equal(player.healthComponent.fullHealth, player.healthComponent.health);
            Host.Step(1f);
            // No primary press appears in this test, yet the enemy ends 24 down, the same loss one
            // wisp causes in the first test.
            Assert.Equal(24f, Game.Missing(enemy), 3);
            Assert.False(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // After one second the buff and the primary override have both ended.
            Assert.NotSame(BansheeSurvivor.fireOrbSkillDef, player.skillLocator.primary.skillDef);
        }

        [Fact]
        public void ExpThrusterChargesHoldingHeightThenBurstsWithFourWisps()
        {
            Game.Start();
            var (player, enemy, input) = Game.Spawn(10f);
            GenericSkill utility = player.skillLocator.utility;
            // Variant 1 of the utility family is EXPThruster, following the order StartTests
            // asserts.
            utility.SetBaseSkill(utility.skillFamily.variants[1].skillDef);
            Game.Press(input, Game.Jump, 0.3f);
            Game.Press(input, Game.Utility, 0.5f);
            Assert.Equal(0f, player.characterMotor.velocity.y);
            Assert.True(player.HasBuff(RoR2Content.Buffs.SmallArmorBoost));
            Assert.True(player.GetComponent<BansheeComponent>().GetThrustersEnabled());
            ChildLocator locator = player.modelLocator.modelTransform.GetComponent<ChildLocator>();
            // The single ScaleParticleSystemDuration under ThrusterModel must sit exactly at the
            // mean of the four thruster child positions.
            Vector3 average = (locator.FindChild("ThrusterLeft").position + locator.FindChild("ThrusterRight").position + locator.FindChild("ThrusterBackLeft").position + locator.FindChild("ThrusterBackRight").position) * 0.25f;
            Assert.Equal(average, locator.FindChild("ThrusterModel").GetComponentsInChildren<ScaleParticleSystemDuration>().Single().transform.position);

            // 0.36 seconds later the Dash machine is idle and the burst has left forward speed
            // between 34 and 35, that is 0.2 × 25 × 7 = 35 minus a tolerance of 1.
            Host.Step(0.36f);
            Assert.IsType<EntityStates.Idle>(EntityStateMachine.FindByCustomName(player.gameObject, "Dash").state);
            Assert.InRange(player.characterMotor.velocity.z, 0.2f * 25f * 7f - 1f, 0.2f * 25f * 7f);
            Assert.False(player.HasBuff(RoR2Content.Buffs.SmallArmorBoost));
            Host.Step(1f);
            // Four wisps at 24 each give 96.
            Assert.Equal(4 * 24f, Game.Missing(enemy), 3);
        }

        /// <summary>Plays on until that many thrown grenades have landed, and gives where their black holes opened.</summary>
        private static Vector3[] Landed(int count)
        {
            // Steps one tick at a time for at most 500 ticks; if fewer fuses appear, it returns
            // what exists, so callers check the count.
            for (int i = 0; i < 500 && Host.Live<ProjectileFuse>().Count() < count; i++) Host.Step(Host.tick);
            return Host.Live<ProjectileFuse>().Select(f => f.transform.position).ToArray();
        }

        private static CharacterBody Enemy(Vector3 position) => Host.SpawnBody("RoR2/Base/Lemurian/LemurianBody.prefab", position, TeamIndex.Monster);

        [Fact]
        public void CalGrenadeLandsAndItsBlackHoleCollapsesAfterTwoSecondsWithinItsRadius()
        {
            Game.Start();
            // The value -30 gives an enemy named behind, which the grenade must never reach.
            var (_, behind, input) = Game.Spawn(-30f);
            Game.Press(input, Game.Special, Host.tick);
            Vector3 hole = Assert.Single(Landed(1));
            Assert.Equal(0f, hole.y);
            Assert.True(hole.z > 10f);
            // Placed 9 and 11 units from the hole, the two enemies bound the collapse radius
            // between those distances.
            CharacterBody near = Enemy(hole + new Vector3(9f, 0f, 0f)), far = Enemy(hole + new Vector3(0f, 0f, 11f));
            // Nothing lands by 1.9 seconds and 84 has landed by 2.1, which brackets the collapse
            // at about two seconds.
            Host.Step(1.9f);
            Assert.Equal(0f, Game.Missing(near));
            Host.Step(0.2f);
            Assert.Equal(84f, Game.Missing(near), 3);
            Assert.Equal(DamageSource.Special, near.healthComponent.lastDamage.damageType.damageSource);
            Assert.Equal(0f, Game.Missing(far));
            Assert.Equal(0f, Game.Missing(behind));
        }

        [Fact]
        public void WithTheScepterHeldCalamitasThrowsThreeGrenadesWithLongerStrongerWiderHoles()
        {
            // The scepter plugin type is passed to Game.Start so its item exists before it is
            // given.
            Game.Start(null, typeof(AncientScepter.AncientScepterMain));
            var (player, _, input) = Game.Spawn(-30f);
            player.inventory.GiveItem(AncientScepter.AncientScepterItem.instance.itemDef);
            // One tick lets the scepter replace the special before the check.
            Host.Step(Host.tick);
            Assert.Same(BansheeSurvivor.gravityNuke, player.skillLocator.special.skillDef);

            Game.Press(input, Game.Special, Host.tick);
            Vector3[] holes = Landed(3);
            Assert.Equal(3, holes.Length);
            Assert.All(holes, h => Assert.Equal(0f, h.y));
            // Each hole's bearing, atan2(x, z) in degrees rounded, must be -30, 0 and 30 once
            // sorted, a fan around the forward axis.
            Assert.Equal(new[] { -30, 0, 30 }, holes.Select(h => Mathf.RoundToInt((float)System.Math.Atan2(h.x, h.z) * Mathf.Rad2Deg)).OrderBy(a => a));
            // The hole with the smallest x² is the 0° one.
            Vector3 middle = holes.OrderBy(h => h.x * h.x).First();
            CharacterBody near = Enemy(middle + new Vector3(0f, 0f, 14f)), far = Enemy(middle + new Vector3(0f, 0f, 16f));
            // With the scepter, both the timing window and the damage double: none at 4.9 seconds,
            // 168 by 5.1 (2 × 84); reach falls between 14 and 16 instead of between 9 and 11.
            Host.Step(4.9f);
            Assert.Equal(0f, Game.Missing(near));
            Host.Step(0.2f);
            Assert.Equal(168f, Game.Missing(near), 3);
            Assert.Equal(0f, Game.Missing(far));
        }
    }
}
