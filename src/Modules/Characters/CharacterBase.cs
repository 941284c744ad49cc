/*
 * Scaffolding for a custom character. CharacterBase keeps one static instance per concrete
 * subclass. Initialize sets it and the bundle, then builds the body prefab from a bundle model,
 * sets up its CharacterModel and attaches an item display rule set. SurvivorBase also builds a
 * display prefab and queues a survivor def. The base never calls the other abstract Initialize
 * methods; a subclass must call them itself.
 */
using System.Collections.Generic;
using BansheeMod.BansheeCharacter.Content;
using RoR2;
using UnityEngine;

namespace BansheeMod.Modules.Characters
{
    /// <summary>A character built from a model in the plug-in's asset bundle on a clone of a game body.</summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
    {
        /// <summary>
        /// The field is static per closed generic type, so each character class has its own
        /// instance.
        /// </summary>
        public static T instance;

        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }
        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        /// <summary>Sets the instance and the asset bundle first: InitializeCharacter may read both.</summary>
        public virtual void Initialize()
        {
            // The cast succeeds when the subclass passes itself as T, as the constraint intends.
            instance = this as T;
            assetBundle = BansheeAssets.mainAssetBundle;
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // The steps run in a set order. The model setup reads the body prefab, and item
            // displays need prefabCharacterModel.
            bodyPrefab = Prefabs.CreateBodyPrefab(assetBundle.LoadAsset<GameObject>(modelPrefabName), bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            prefabCharacterModel = Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos);
            characterModelObject = prefabCharacterModel.gameObject;
            InitializeItemDisplays();
        }

        public virtual void InitializeItemDisplays()
        {
            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.name = "idrs" + bodyName;
            prefabCharacterModel.itemDisplayRuleSet = itemDisplayRuleSet;
            // When itemDisplays is null, the model keeps an empty rule set named for the body.
            itemDisplays?.SetItemDisplays(itemDisplayRuleSet);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    /// <summary>A character that is also a survivor: it has a display prefab and a survivor def.</summary>
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>, new()
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // The base runs first because both the display prefab and the survivor def need
            // bodyPrefab.
            base.InitializeCharacter();
            displayPrefab = Prefabs.CreateDisplayPrefab(assetBundle, displayPrefabName);
            // The survivor's color and sort position both come from bodyInfo.
            Content.CreateSurvivor(bodyPrefab, displayPrefab, bodyInfo.bodyColor, survivorTokenPrefix, characterUnlockableDef, bodyInfo.sortPosition);
        }
    }

    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;
        public Texture characterPortrait;
        public Color bodyColor;
        public float sortPosition;
        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth;
        public float healthGrowth;
        public float healthRegen;
        public float regenGrowth;
        public float shield;
        public float shieldGrowth;
        public float moveSpeed;
        public float moveSpeedGrowth;
        public float acceleration;
        public float jumpPower;
        public float jumpPowerGrowth;
        public float damage;
        public float damageGrowth;
        public float attackSpeed;
        public float attackSpeedGrowth;
        public float armor;
        public float armorGrowth;
        public float crit;
        public float critGrowth;
        public int jumpCount;
        public bool autoCalculateLevelStats;
    }

    public class CustomRendererInfo
    {
        /// <summary>The ChildLocator name of the child that carries the renderer.</summary>
        public string childName;
    }

    /// <summary>Fills the item display rule set that is put on the character's model.</summary>
    public abstract class ItemDisplaysBase
    {
        public void SetItemDisplays(ItemDisplayRuleSet itemDisplayRuleSet)
        {
            // Each call starts a new list and replaces keyAssetRuleGroups outright. An override
            // that adds nothing leaves an empty array.
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(itemDisplayRules);
            itemDisplayRuleSet.keyAssetRuleGroups = itemDisplayRules.ToArray();
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
