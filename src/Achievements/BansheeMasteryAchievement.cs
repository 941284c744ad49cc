/*
 * Declares the Banshee mastery achievement, registered under the achievement and unlockable
 * identifiers that the two constants below repeat. Its requirements are the Banshee survivor's
 * body name and a difficulty coefficient of 3.
 */
using BansheeMod.BansheeCharacter;
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.Modules.Achievements;
using RoR2;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.Achievements {
    [RegisterAchievement("CYRAVIO_BANSHEE_masteryAchievement", "CYRAVIO_BANSHEE_masteryUnlockable", null, 3u, null)]
    public class BansheeMasteryAchievement : BaseMasteryAchievement {
        public override string RequiredCharacterBody => Modules.Characters.CharacterBase<BansheeSurvivor>.instance.bodyName;

        public override float RequiredDifficultyCoefficient => 3f;

        public const string identifier = "CYRAVIO_BANSHEE_masteryAchievement";

        public const string unlockableIdentifier = "CYRAVIO_BANSHEE_masteryUnlockable";
    }
}
