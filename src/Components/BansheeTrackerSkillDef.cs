/*
 * A SkillDef that can fire and shows ready only while the BansheeTracker on the same object has a
 * target. The tracker is looked up once when the skill is assigned and cached in the slot's
 * instance data.
 */
using UnityEngine;
using RoR2;
using RoR2.Skills;
using JetBrains.Annotations;
using BansheeMod.Modules;
using BansheeMod.BansheeCharacter.Content;

namespace BansheeMod.BansheeCharacter.Components {
    public class BansheeTrackerSkillDef : SkillDef {
        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot) {
            return new InstanceData {
                tracker = skillSlot.GetComponent<BansheeTracker>()
            };
        }

        private static bool HasTarget([NotNull] GenericSkill skillSlot) {
            BansheeTracker tracker = ((InstanceData)skillSlot.skillInstanceData).tracker;
            // A missing tracker component gives null here, so the skill then never counts as ready
            // or executable.
            return tracker != null && tracker.GetTrackingTarget();
        }

        public override bool CanExecute([NotNull] GenericSkill skillSlot) {
            return HasTarget(skillSlot) && base.CanExecute(skillSlot);
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot) {
            return base.IsReady(skillSlot) && HasTarget(skillSlot);
        }

        protected class InstanceData : BaseSkillInstanceData {
            public BansheeTracker tracker;
        }
    }
}
