// Stand-in for the scepter mod (AncientScepter): its item, the skill replacements registered with it,
// and a plug-in that gives a body holding the item its replacement. Written from this plug-in's
// callers; not that mod's code.
using System.Collections.Generic;
using BepInEx;

namespace AncientScepter
{
    public abstract class ItemBase<T> where T : ItemBase<T>
    {
        public static T instance;
        public global::RoR2.ItemDef itemDef;
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        public struct Replacement { public global::RoR2.Skills.SkillDef skillDef; public string bodyName; public global::RoR2.SkillSlot slot; public int variant; }
        public readonly List<Replacement> replacements = new List<Replacement>();
        public bool RegisterScepterSkill(global::RoR2.Skills.SkillDef replacingDef, string targetBodyName, global::RoR2.SkillSlot targetSlot, int targetVariant)
        {
            replacements.Add(new Replacement { skillDef = replacingDef, bodyName = targetBodyName, slot = targetSlot, variant = targetVariant });
            return true;
        }
    }

    /// <summary>The scepter mod: a body holding the item gets the registered skill on its slot while that slot has the replaced variant.</summary>
    [BepInPlugin("com.DestroyedClone.AncientScepter", "StandardScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin
    {
        private void Awake() => AncientScepterItem.instance = new AncientScepterItem { itemDef = new global::RoR2.ItemDef { name = "AncientScepter" } };

        private void FixedUpdate()
        {
            foreach (var body in Stubs.Host.Live<global::RoR2.CharacterBody>())
            {
                if (!body.inventory || body.inventory.GetItemCountEffective(AncientScepterItem.instance.itemDef) <= 0) continue;
                foreach (var r in AncientScepterItem.instance.replacements)
                {
                    global::RoR2.GenericSkill slot = body.skillLocator.GetSkill(r.slot);
                    if (body.bodyIndex == global::RoR2.BodyCatalog.FindBodyIndex(r.bodyName) && slot && slot.baseSkill == slot.skillFamily.variants[r.variant].skillDef)
                        slot.SetSkillOverride(this, r.skillDef, global::RoR2.GenericSkill.SkillOverridePriority.Upgrade);
                }
            }
        }
    }
}
