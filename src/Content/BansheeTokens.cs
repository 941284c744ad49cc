/*
 * Builds the Banshee's display strings and adds each one with Language.Add under the key prefix
 * plus a suffix. Damage figures are read from the BansheeConfig coefficients, multiplied by 100,
 * and formatted into the text when AddBansheeTokens runs. Later config changes therefore do not
 * reach strings already added. Init then calls Language.PrintOutput with the file name
 * Banshee.txt.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;
using BansheeMod.Modules;
using BansheeMod.Modules.Achievements;

namespace BansheeMod.BansheeCharacter.Content
{
    public static class BansheeTokens
    {
        public static void Init()
        {
            AddBansheeTokens();

            // Called after AddBansheeTokens so that every token has been added first.
            Language.PrintOutput("Banshee.txt");
        }

        #region Character
        public static void AddBansheeTokens()
        {
            // Every key below starts with this prefix; for example, the name key becomes
            // CYRAVIO_BANSHEE_NAME.
            string prefix = "CYRAVIO_BANSHEE_";

            // Each tip in the description ends with two Environment.NewLine breaks, which puts a
            // blank line between tips.
            string descriptionText = "The Banshee is an aerial survivor who excels at weaving in and out of close quarters combat.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine;
            descriptionText += "< ! > ATK Umbrella is slow to swing but is a great way to get airborne. You can also swing while hovering when no enemy is tracked."+ Environment.NewLine + Environment.NewLine;
            descriptionText += "< ! > Building up stocks of Dive Bomb before unleashing it can deal devastating damage in its sweet spot." + Environment.NewLine + Environment.NewLine;
            descriptionText += "< ! > HDN Thrusters can considerably increase the Banshees mobility in the air - use it sparingly to dodge lethal enemy projectiles." + Environment.NewLine + Environment.NewLine;
            descriptionText += "< ! > The CAL Grenade is great at grouping up enemies - Try to aim your Dive Bomb at its center for maximum efficiency!" + Environment.NewLine + Environment.NewLine;
            string loreText = "As tools become weapons, new forces have risin within The House Beyonds strict hierarchy in order to \"experiment\" with their new found technologies. Among these forces, The Banshees dominate in aerial weaponary with their FLT Umbrellas. With the ability to summon wisps and collapse gravity its destructive capabilities are endless. In the future, The House Beyond hopes to perfect their designs beyond the sun and the moon.";
            string outroText = "..and so she left, her whispers echoing through eternity.";
            string outroFailureText = "..and so she vanished, echoing a deafening silence.";

            Language.Add(prefix + "NAME", "Banshee");
            Language.Add(prefix + "DESCRIPTION", descriptionText);
            Language.Add(prefix + "SUBTITLE", "Harbinger of the House Beyond");
            Language.Add(prefix + "LORE", loreText);
            Language.Add(prefix + "OUTRO_FLAVOR", outroText);
            Language.Add(prefix + "OUTRO_FAILURE", outroFailureText);

            #region Passive
            Language.Add(prefix + "PASSIVE_NAME", "FLT Umbrella");
            // A coefficient is shown as a percentage; for example, 2.5 is formatted as 250%
            // damage.
            Language.Add(prefix + "PASSIVE_DESCRIPTION", "Holding the Jump key causes the Banshee to hover in the air. " + string.Format("While hovering with a tracked enemy, your <style=cIsUtility>Primary Skill</style> fires a wisp instead, dealing <style=cIsDamage>{0}% damage</style>.", BansheeConfig.wispDamageCoefficient.Value * 100f));
            #endregion

            #region Primary

            Language.Add(prefix + "PRIMARY_ATKUMBRELLA_NAME", "ATK Umbrella");
            // Two separate format calls fill in the normal swing coefficient and the third-swing
            // coefficient. The THRST variant below uses the same two values.
            Language.Add(prefix + "PRIMARY_ATKUMBRELLA_DESCRIPTION", "<color=#ba8fff>Omen</color>. Slash in front for" + string.Format(" <style=cIsDamage>{0}% damage</style>. Every 3rd slash thrusts you forward and airborne dealing", BansheeConfig.swingDamageCoefficient.Value * 100f) + string.Format(" <style=cIsDamage>{0}% damage</style>.", BansheeConfig.swing3DamageCoefficient.Value * 100f));
            Language.Add(prefix + "PRIMARY_THRSTUMBRELLA_NAME", "THRST Umbrella");
            Language.Add(prefix + "PRIMARY_THRSTUMBRELLA_DESCRIPTION", "<color=#ba8fff>Omen</color>. Slash in front for" + string.Format(" <style=cIsDamage>{0}% damage</style>. Every 3rd slash thrusts you airborne dealing", BansheeConfig.swingDamageCoefficient.Value * 100f) + string.Format(" <style=cIsDamage>{0}% damage</style>.", BansheeConfig.swing3DamageCoefficient.Value * 100f));
            Language.Add(prefix + "PRIMARY_WISP_NAME", "Ethereal Wisp");
            Language.Add(prefix + "PRIMARY_WISP_DESCRIPTION", string.Format("Fires a wisp for <style=cIsDamage>{0}% damage</style>.", BansheeConfig.wispDamageCoefficient.Value * 100f));
            #endregion
            #region Secondary
            Language.Add(prefix + "SECONDARY_DIVE_NAME", "Dive Bomb");
            // Only the base dive damage comes from config; the per-charge bonus is described in
            // words only.
            Language.Add(prefix + "SECONDARY_DIVE_DESCRIPTION", "<style=cIsUtility>Aerodynamic</style>. Dive down dealing " + string.Format("<style=cIsDamage>{0}% damage</style> on impact. ", BansheeConfig.diveBombDamageCoefficient.Value * 100f) + "<style=cIsHealth>Consumes</style> all <style=cIsUtility>skill</style> charges increasing <style=cIsDamage>damage dealt</style> for each consumed.");
            #endregion
            #region Utility
            Language.Add(prefix + "UTILITY_THRUST_NAME", "HDN Thrusters");
            Language.Add(prefix + "UTILITY_THRUST_DESCRIPTION", "<color=#ba8fff>Omen</color>. Dash in a direction.");
            Language.Add(prefix + "UTILITY_SUPERTHRUST_NAME", "EXP Thruster");
            // The count of 4 extra activations is fixed text, not read from config.
            Language.Add(prefix + "UTILITY_SUPERTHRUST_DESCRIPTION", "<color=#ba8fff>Omen</color>. Dash in a direction. <color=#ba8fff>Omen</color> activates an additional <style=cIsUtility>4</style> times.");
            #endregion
            #region Special
            Language.Add(prefix + "SPECIAL_CALAMITAS_NAME", "CAL Grenade");
            // The 2-second delay is fixed text, while the damage comes from the gravity bomb
            // coefficient.
            Language.Add(prefix + "SPECIAL_CALAMITAS_DESCRIPTION", "Throw a grenade that creates an unstable black hole. " + string.Format("After <style=cIsUtility>2</style> seconds, the black hole collapses dealing <style=cIsDamage>{0}% damage</style>.", BansheeConfig.gravityBombDamageCoefficient.Value * 100f));

            Language.Add(prefix + "SPECIAL_SCEP_CALAMITAS_NAME", "Calamitas");
            // The scepter version uses the same damage coefficient as the normal grenade; only the
            // grenade count and the 5-second delay differ, and both are fixed text.
            Language.Add(prefix + "SPECIAL_SCEP_CALAMITAS_DESCRIPTION", "Throw 3 grenades that creates unstable black holes.</style>. " + string.Format("After <style=cIsUtility>5</style> seconds, the black holes collapse dealing <style=cIsDamage>{0}% damage</style>.", BansheeConfig.gravityBombDamageCoefficient.Value * 100f));
            #endregion
            #region Achievements
            // The achievement identifier used for these keys is the same one BansheeUnlockables
            // passes when creating the character unlockable, so both refer to the same name token.
            Language.Add(Tokens.GetAchievementNameToken("CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT"), "I'm Mary Poppins Bitch!");
            Language.Add(Tokens.GetAchievementDescriptionToken("CYRAVIO_BANSHEE_UNLOCK_ACHIEVEMENT"), "Complete a stage without touching the ground more than once.");
            #endregion
        }
        #endregion
    }
}
