/*
 * Checks that language tokens can be looked up after Game.Start and that they are also written to
 * Banshee.txt in the plugin's folder.
 */
using System.IO;
using Xunit;

namespace BansheeMod.Tests
{
    public class TokensTests
    {
        [Fact]
        public void TokensAreRegisteredAndWrittenBesideThePlugin()
        {
            Game.Start();
            Assert.Equal("Banshee", RoR2.Language.GetString("CYRAVIO_BANSHEE_NAME"));
            Assert.Contains("250% damage", RoR2.Language.GetString("CYRAVIO_BANSHEE_PRIMARY_ATKUMBRELLA_DESCRIPTION"));
            Assert.Contains("700% damage", RoR2.Language.GetString("CYRAVIO_BANSHEE_SPECIAL_CALAMITAS_DESCRIPTION"));
            Assert.Contains("Omen", RoR2.Language.GetString("CYRAVIO_BANSHEE_KEYWORD_OMEN"));
            Assert.Contains("Aerodynamic", RoR2.Language.GetString("CYRAVIO_BANSHEE_KEYWORD_AERODYNAMIC"));
            Assert.Equal("I'm Mary Poppins Bitch!", RoR2.Language.GetString("ACHIEVEMENT_CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT_NAME"));

            // The file is found next to the plugin through BansheePlugin.instance.Info.Location.
            string written = File.ReadAllText(Path.Combine(Path.GetDirectoryName(BansheePlugin.instance.Info.Location), "Banshee.txt"));
            // Entries are written as quoted key, space-colon-space, quoted value, with the rich
            // text style tags kept verbatim.
            Assert.Contains("\"CYRAVIO_BANSHEE_SECONDARY_DIVE_DESCRIPTION\" : \"<style=cIsUtility>Aerodynamic</style>. Dive down dealing <style=cIsDamage>250% damage</style>", written);
            Assert.Contains("\"ACHIEVEMENT_CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT_DESCRIPTION\"", written);
            Assert.Contains("\"CYRAVIO_BANSHEE_KEYWORD_OMEN\"", written);
        }
    }
}
