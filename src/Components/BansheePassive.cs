using HG;
using RoR2;
using UnityEngine;
using RoR2.Skills;

namespace BansheeMod.BansheeCharacter.Components {
    //Just tells each state what you're trying to do
    public class BansheePassive : MonoBehaviour {
        public SkillDef bansheePassive;
        public GenericSkill passiveSkillSlot;

        /// <summary>
        /// This is true only when the passive slot holds exactly this SkillDef, and it is false if
        /// either field is unset.
        /// </summary>
        public bool isGlide => this.bansheePassive && this.passiveSkillSlot && this.passiveSkillSlot.skillDef == this.bansheePassive;
    }
}
