/*
 * Adds eleven entity state types to the mod's content, one AddEntityState call per type. These are
 * the Banshee's skill states plus the shared base projectile state.
 */
using RoR2;
using BansheeMod.Modules;
using UnityEngine;
using RoR2.Skills;
using BansheeMod.BansheeCharacter.SkillStates;
using BansheeMod.Modules.BaseContent.BaseStates;

namespace BansheeMod.BansheeCharacter.Content
{
    public static class BansheeStates
    {
        public static void Init()
        {
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.MainState));
            // The shared base projectile state is registered here along with the Banshee-specific
            // states.
            Modules.Content.AddEntityState(typeof(BansheeMod.Modules.BaseContent.BaseStates.BaseProjectileState));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.FireOrb));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.SlashCombo));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.SlashComboAlt));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.Divebomb));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.UmbrellaOn));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.Thruster));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.SuperThruster));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.ThrowGravityBomb));
            Modules.Content.AddEntityState(typeof(BansheeMod.BansheeCharacter.SkillStates.ScepterGravityBomb));

        }
    }
}
