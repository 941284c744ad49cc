/*
 * Gives a body its skill slots and fills them, builds SkillDefs from SkillDefInfo settings, and
 * builds skins. CreateSkillFamilies must run first, because the Add*Skills helpers read the slots
 * it stores on the SkillLocator; each slot gets a new, registered SkillFamily of its own.
 * AddSkillsToFamily appends variants, so a variant's index is its order of addition across calls.
 * CreateSkillDef copies every SkillDefInfo field onto a new def and registers it.
 */
using System.Linq;
using BansheeMod.BansheeCharacter.Components;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace BansheeMod.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Gives the body a slot with its own skill family for each of the four skills, and one for
        /// the passive when the body carries a BansheePassive. The cloned body's slots go first.
        /// </summary>
        internal static void CreateSkillFamilies(GameObject targetPrefab, bool destroyExisting = true)
        {
            // GetComponentsInChildren also finds slots on child objects. With destroyExisting
            // false, the old slots stay and the new ones are added beside them.
            if (destroyExisting)
            {
                foreach (GenericSkill skill in targetPrefab.GetComponentsInChildren<GenericSkill>())
                {
                    Object.DestroyImmediate(skill);
                }
            }

            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            BansheePassive passive = targetPrefab.GetComponent<BansheePassive>();
            // Unity's bool conversion treats a missing component as false, so a body without
            // BansheePassive gets only the four slots. When present, the passive slot is added
            // first.
            if (passive)
            {
                passive.passiveSkillSlot = CreateGenericSkillWithSkillFamily(targetPrefab, "Passive");
            }
            skillLocator.primary = CreateGenericSkillWithSkillFamily(targetPrefab, "Primary");
            skillLocator.secondary = CreateGenericSkillWithSkillFamily(targetPrefab, "Secondary");
            skillLocator.utility = CreateGenericSkillWithSkillFamily(targetPrefab, "Utility");
            skillLocator.special = CreateGenericSkillWithSkillFamily(targetPrefab, "Special");
        }

        private static GenericSkill CreateGenericSkillWithSkillFamily(GameObject targetPrefab, string familyName)
        {
            GenericSkill skill = targetPrefab.AddComponent<GenericSkill>();
            // Names follow the prefab: for a prefab named X, the primary slot is XPrimary and its
            // family is XPrimaryFamily.
            skill.skillName = targetPrefab.name + familyName;
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.name = targetPrefab.name + familyName + "Family";
            // The family is set through the backing field and is registered with Content at once,
            // before any variant is added.
            skill._skillFamily = skillFamily;
            Content.AddSkillFamily(skillFamily);
            return skill;
        }

        internal static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            // Concat keeps the family's earlier variants ahead of the new ones. For example, a
            // family holding one variant that is given two more puts them at positions 1 and 2 of
            // variants.
            skillFamily.variants = skillFamily.variants.Concat(skillDefs.Select(skillDef => new SkillFamily.Variant { skillDef = skillDef })).ToArray();
        }

        /// <summary>
        /// Takes the family itself, because the passive slot is kept on BansheePassive, not on the
        /// SkillLocator.
        /// </summary>
        internal static void AddPassiveSkills(SkillFamily passiveSkillFamily, params SkillDef[] skillDefs) => AddSkillsToFamily(passiveSkillFamily, skillDefs);

        /// <summary>
        /// Each of these looks up the SkillLocator again and throws if CreateSkillFamilies has not
        /// filled that slot.
        /// </summary>
        internal static void AddPrimarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);

        internal static void AddSecondarySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);

        internal static void AddUtilitySkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);

        internal static void AddSpecialSkills(GameObject targetPrefab, params SkillDef[] skillDefs) => AddSkillsToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);

        internal static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo) => CreateSkillDef<SkillDef>(skillDefInfo);

        /// <summary>
        /// The generic form lets a SkillDef subclass receive the same settings; its own extra
        /// fields stay at their defaults.
        /// </summary>
        internal static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;
            skillDef.keywordTokens = skillDefInfo.keywordTokens;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;

            skillDef.resetCooldownTimerOnUse = skillDefInfo.resetCooldownTimerOnUse;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;
            skillDef.beginSkillCooldownOnSkillEnd = skillDefInfo.beginSkillCooldownOnSkillEnd;

            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.autoHandleLuminousShot = skillDefInfo.autoHandleLuminousShot;

            // Every def built here is handed to Content, even one that is never added to a family.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        /// <summary>
        /// An empty array, not null, when a skill has no keywords.
        /// </summary>
        public string[] keywordTokens = new string[0];
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;

        public float baseRechargeInterval;
        /// <summary>
        /// One charge by default: a single stock, refilled one at a time, with one needed and one
        /// used per cast.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;

        public bool resetCooldownTimerOnUse;
        /// <summary>
        /// Unlike most flags here, this one, isCombatSkill and cancelSprintingOnActivation default
        /// to true.
        /// </summary>
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;

        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool autoHandleLuminousShot;

        public SkillDefInfo() { }

        /// <summary>A skill with no cooldown that is used whenever its machine is free.</summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon, SerializableEntityStateType activationState, string activationStateMachineName)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
        }
    }

    internal static class Skins
    {
        /// <summary>The skin starts from a copy of the model's renderer infos, so editing it leaves the model's own untouched.</summary>
        internal static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            // The skin's name also serves as its name token, so the language token must equal
            // skinName.
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDef.unlockableDef = unlockableDef;
            return skinDef;
        }

        /// <summary>Pairs each renderer with the mesh of the same position in the list; an empty name leaves that renderer's mesh.</summary>
        internal static SkinDef.MeshReplacement[] getMeshReplacements(AssetBundle assetBundle, CharacterModel.RendererInfo[] defaultRendererInfos, params string[] meshes)
        {
            // Each name is paired with its index before empty names are dropped, so positions stay
            // aligned: meshes ("a", "", "b") replace the meshes of renderers 0 and 2 only. A list
            // with more names than renderer infos throws at the missing index.
            return meshes.Select((meshName, i) => new { meshName, i })
                .Where(m => !string.IsNullOrEmpty(m.meshName))
                .Select(m => new SkinDef.MeshReplacement { renderer = defaultRendererInfos[m.i].renderer, mesh = assetBundle.LoadAsset<Mesh>(m.meshName) })
                .ToArray();
        }
    }
}
