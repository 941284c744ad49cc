namespace BansheeMod.Modules
{
    public static class Tokens
    {
        public const string agileKeyword = "KEYWORD_AGILE";
        public const string omenKeyword = "CYRAVIO_BANSHEE_KEYWORD_OMEN";
        public const string aerodynamicKeyword = "CYRAVIO_BANSHEE_KEYWORD_AERODYNAMIC";

        /// <summary>
        /// Omen sends the wisp of the umbrella's third swing and of the thrusters; Aerodynamic is Dive
        /// Bomb's airborne-only rule; Agile is the game's own.
        /// </summary>
        public static void AddKeywordTokens()
        {
            Language.Add(agileKeyword, "<style=cKeywordName>Agile</style><style=cSub>The skill can be used while sprinting.</style>");
            Language.Add(omenKeyword, "<style=cKeywordName>Omen</style><style=cSub>Sends an <style=cIsUtility>Ethereal Wisp</style> at the nearest enemy.</style>");
            Language.Add(aerodynamicKeyword, "<style=cKeywordName>Aerodynamic</style><style=cSub>Can only be used while airborne.</style>");
        }

        public static string GetAchievementNameToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_NAME";

        public static string GetAchievementDescriptionToken(string identifier) => "ACHIEVEMENT_" + identifier.ToUpperInvariant() + "_DESCRIPTION";
    }
}
