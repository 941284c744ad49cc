/*
 * Checks the config file the plug-in writes on start, and that its values reach the body prefab
 * and the skill text, including an entry whose text cannot be read as a number.
 */
using System.IO;
using RoR2;
using Xunit;

namespace BansheeMod.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void EntriesAreWrittenWithTheirDefaults()
        {
            Game.Start();
            string text = File.ReadAllText(BansheePlugin.instance.Config.ConfigFilePath);
            Assert.Contains("[Stats - 01]", text);
            // Carriage returns are stripped so the check holds whatever line ending the file was
            // written with.
            Assert.Contains("# Default value: 12\nChange Base Damage Value = 12", text.Replace("\r", ""));
            Assert.Contains("[QOL - 02]", text);
            Assert.Contains("Unlock Banshee = True", text);
            Assert.Contains("Change Max Wisp Tracking Distance = 60", text);
        }

        [Fact]
        public void ChangedValuesReachTheBodyAndTheSkillTextWhileAnUnreadableOneKeepsItsDefault()
        {
            // "lots" cannot be parsed, so health keeps its default of 110, and the file is written
            // back with that value.
            Game.Start("[Stats - 01]\nChange Base Damage Value = 20\nChange Max Health Value = lots\nChange ATK Umbrella Damage Coefficient = 4\n");
            CharacterBody body = BodyCatalog.FindBodyPrefab("BansheeBody").GetComponent<CharacterBody>();
            Assert.Equal(20f, body.baseDamage);
            Assert.Equal(4f, body.levelDamage);
            // The coefficient 4 shows in the description as 400%.
            Assert.Contains("400% damage", RoR2.Language.GetString("CYRAVIO_BANSHEE_PRIMARY_ATKUMBRELLA_DESCRIPTION"));
            Assert.Equal(110f, body.baseMaxHealth);
            Assert.Contains("Change Max Health Value = 110", File.ReadAllText(BansheePlugin.instance.Config.ConfigFilePath));
        }
    }
}
