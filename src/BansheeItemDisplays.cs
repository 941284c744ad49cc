using System.Collections.Generic;
using BansheeMod.Modules.Characters;
using RoR2;

namespace BansheeMod.BansheeCharacter
{
    /// <summary>The rules place item models on the character's art; the placeholder art has none.</summary>
    public class BansheeItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
