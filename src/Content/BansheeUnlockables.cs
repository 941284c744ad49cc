/*
 * Creates the character unlockable only when the forceUnlock config entry is off, using the
 * achievement name token and the texBansheeIcon sprite from the survivor's asset bundle. Otherwise
 * characterUnlockableDef stays null. This code never assigns the mastery skin or alternate utility
 * fields.
 */
using BansheeMod.Modules;
using BansheeMod.Modules.Characters;
using BansheeMod.BansheeCharacter.Achievements;
using BansheeMod.BansheeCharacter;
using RoR2;
using UnityEngine;

namespace BansheeMod.BansheeCharacter.Content {
    public static class BansheeUnlockables {
        public static UnlockableDef characterUnlockableDef = null;

        public static UnlockableDef masterySkinUnlockableDef = null;

        public static UnlockableDef altUtilityUnlockableDef = null;

        public static void Init() {
            if (!BansheeConfig.forceUnlock.Value) {
                characterUnlockableDef = Modules.Content.CreateAndAddUnlockableDef("CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT", Tokens.GetAchievementNameToken("CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT"), CharacterBase<BansheeSurvivor>.instance.assetBundle.LoadAsset<Sprite>("texBansheeIcon"));
            }
        }
    }
}
