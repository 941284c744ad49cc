/*
 * Holds the character's tunable values as static BepInEx config entries, all created in one pass
 * by Init through Modules.Config.BindAndOptions. Each field stays null until Init has run, so any
 * code reading a stat, growth value or skill coefficient must run after Init. Every entry is bound
 * with a section, key, default and description, and its value then comes from the config file,
 * with the default used only when nothing is stored yet.
 */
using BansheeMod.Modules;
using BepInEx.Configuration;
using RoR2;

namespace BansheeMod.BansheeCharacter.Content
{
    public static class BansheeConfig
    {
        /// <summary>
        /// Bound last in Init under the QOL section, with a default of true.
        /// </summary>
        public static ConfigEntry<bool> forceUnlock;

        // General Stats And Level Stats

        public static ConfigEntry<float> maxHealth;
        public static ConfigEntry<float> healthRegen;
        public static ConfigEntry<float> armor;
        public static ConfigEntry<float> shield;
        public static ConfigEntry<int> jumpCount;
        public static ConfigEntry<float> damage;
        public static ConfigEntry<float> attackSpeed;
        public static ConfigEntry<float> crit;
        public static ConfigEntry<float> moveSpeed;
        public static ConfigEntry<float> acceleration;
        public static ConfigEntry<float> hoverAcceleration;
        public static ConfigEntry<float> jumpPower;
        /// <summary>
        /// Bound alongside the growth entries below; Init only stores it and does not consult it
        /// when deciding which growth values get bound.
        /// </summary>
        public static ConfigEntry<bool> autoCalculateLevelStats;
        public static ConfigEntry<float> healthGrowth;
        public static ConfigEntry<float> regenGrowth;
        public static ConfigEntry<float> armorGrowth;
        public static ConfigEntry<float> shieldGrowth;
        public static ConfigEntry<float> damageGrowth;
        public static ConfigEntry<float> attackSpeedGrowth;
        public static ConfigEntry<float> critGrowth;
        public static ConfigEntry<float> moveSpeedGrowth;
        public static ConfigEntry<float> jumpPowerGrowth;

        // Skill Stats
        public static ConfigEntry<float> swingDamageCoefficient;
        public static ConfigEntry<float> swing3DamageCoefficient;
        public static ConfigEntry<float> wispDamageCoefficient;
        public static ConfigEntry<float> gravityBombDamageCoefficient;
        public static ConfigEntry<float> diveBombDamageCoefficient;
        public static ConfigEntry<float> gravityBombRadius;
        public static ConfigEntry<float> wispTrackingDistance;
        public static ConfigEntry<bool> allowUnrestrictedHoverCanceling;


        public static void Init()
        {
            // Both section names are plain strings passed to every call, so entries are grouped by
            // the exact text; editing one moves all its entries to a new section, and values saved
            // under the old name stop being read.
            string categoryStats = "Stats - 01";
            string categoryQOL = "QOL - 02";


            // Stats

            damage = Modules.Config.BindAndOptions<float>(categoryStats, "Change Base Damage Value", 12f, "", true);
            // Key strings identify the stored values in the config file, so renaming one makes a
            // previously saved value stop applying and the default here is used instead, such as
            // 110 for health or 12 for damage.
            maxHealth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Max Health Value", 110f, "", true);
            healthRegen = Modules.Config.BindAndOptions<float>(categoryStats, "Change Health Regen Value", 1.5f, "", true);
            armor = Modules.Config.BindAndOptions<float>(categoryStats, "Change Armor Value", 0f, "", true);
            shield = Modules.Config.BindAndOptions<float>(categoryStats, "Change Shield Value", 0f, "", true);
            jumpCount = Modules.Config.BindAndOptions<int>(categoryStats, "Change Jump Count", 1, "", true);
            attackSpeed = Modules.Config.BindAndOptions<float>(categoryStats, "Change Attack Speed Value", 1f, "", true);
            crit = Modules.Config.BindAndOptions<float>(categoryStats, "Change Crit Value", 1f, "", true);
            moveSpeed = Modules.Config.BindAndOptions<float>(categoryStats, "Change Move Speed Value", 7f, "", true);
            acceleration = Modules.Config.BindAndOptions<float>(categoryStats, "Change Acceleration Value", 80f, "", true);
            hoverAcceleration = Modules.Config.BindAndOptions<float>(categoryStats, "Change Hover Acceleration Value", 80f, "", true);
            jumpPower = Modules.Config.BindAndOptions<float>(categoryStats, "Change Jump Power Value", 15f, "", true);
            autoCalculateLevelStats = Modules.Config.BindAndOptions<bool>(categoryStats, "Auto Calculate Level Stats", true, "", true);
            // Among the growth defaults, only health (0.3), regen (0.2) and damage (0.2) are
            // nonzero; armor, shield, attack speed, crit, move speed and jump power growth all
            // default to 0.
            healthGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Health Growth Value", 0.3f, "", true);
            regenGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Regen Growth Value", 0.2f, "", true);
            armorGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Armor Growth Value", 0f, "", true);
            shieldGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Shield Growth Value", 0f, "", true);
            damageGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Damage Growth Value", 0.2f, "", true);
            attackSpeedGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Attack Speed Growth Value", 0f, "", true);
            critGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Crit Growth Value", 0f, "", true);
            moveSpeedGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Move Speed Growth Value", 0f, "", true);
            jumpPowerGrowth = Modules.Config.BindAndOptions<float>(categoryStats, "Change Jump Power Growth Value", 0f, "", true);

            // Skill Stats

            swingDamageCoefficient = Modules.Config.BindAndOptions<float>(categoryStats, "Change ATK Umbrella Damage Coefficient", 2.5f, "", true);
            // The stab has its own coefficient, 3 by default against 2.5 for the regular umbrella
            // swing, and like the other skill entries it sits in the Stats section rather than a
            // separate one.
            swing3DamageCoefficient = Modules.Config.BindAndOptions<float>(categoryStats, "Change ATK Umbrella Stab Damage Coefficient", 3f, "", true);
            wispDamageCoefficient = Modules.Config.BindAndOptions<float>(categoryStats, "Change Wisp Damage Coefficient", 2f, "", true);
            // The key marks this as a per-stock value, so the 2.5 default is the amount for one
            // stock rather than a total.
            diveBombDamageCoefficient = Modules.Config.BindAndOptions<float>(categoryStats, "Change Dive Bomb Damage Coefficient per stock", 2.5f, "", true);
            gravityBombDamageCoefficient = Modules.Config.BindAndOptions<float>(categoryStats, "Change Gravity Bomb Damage Coefficient", 7f, "", true);
            gravityBombRadius = Modules.Config.BindAndOptions<float>(categoryStats, "Change Gravity Bomb Radius", 10f, "", true);
            // Unlike the entries above, this one and the hover-canceling entry pass false as the
            // final argument to BindAndOptions.
            wispTrackingDistance = Modules.Config.BindAndOptions<float>(categoryStats, "Change Max Wisp Tracking Distance", 60f, "", false);

            // Quality of Life

            allowUnrestrictedHoverCanceling = Modules.Config.BindAndOptions<bool>(categoryQOL, "Allow Unrestricted Hover Canceling", false, "When set to true, hovering will immediately allow you to melee again (Similar to acrid sprint canceling).", false);

            // No explicit type argument is given here; the bool default of true lets the compiler
            // infer ConfigEntry<bool>, matching the field.
            forceUnlock = Modules.Config.BindAndOptions(categoryQOL, "Unlock Banshee", true, "Unlock Banshee.", true);
        }
    }
}
