/*
 * Defines the Banshee survivor for Risk of Rain 2 and builds its body prefab during startup.
 * InitializeCharacter sets the unlockable first, then runs the base setup, then state machines,
 * skills, skins, the AI master and extra body components, in that order. It ends by copying the
 * prefab into a static field and hooking game methods. The body's stats come from config entries;
 * each growth value is a config fraction times its base value. The hooks find this body by its
 * catalog index and check whether the state machine named "Body" is in Divebomb, so teleports
 * treat a dive differently. EmotesAPI and AncientScepter support only runs when the plugin reports
 * those mods as installed.
 */
using BansheeMod.Modules.Characters;
using RoR2.Skills;
using RoR2;
using UnityEngine;
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.Modules;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.SkillStates;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using System.Reflection;
using AncientScepter;
using EntityStates;
using R2API;
using UnityEngine.Networking;
using RoR2.Orbs;
using System.Runtime.CompilerServices;
using EmotesAPI;

namespace BansheeMod.BansheeCharacter
{
    public class BansheeSurvivor : SurvivorBase<BansheeSurvivor>
    {
        /// <summary>
        /// Prefix for every language token built in this class; for example BANSHEE_PREFIX + "NAME"
        /// gives "CYRAVIO_BANSHEE_NAME". The passive's tokens are written out in full with the same
        /// text, so changing this constant leaves them unchanged.
        /// </summary>
        public const string BANSHEE_PREFIX = "CYRAVIO_BANSHEE_";

        //the name of the assetbundle you will load from
        public static string assetBundleName => "banshee";

        //the name of the character's body prefab
        public override string bodyName => "BansheeBody";

        //name of the character's master prefab
        public override string masterName => "BansheeMonsterMaster";

        //name of the model prefab
        public override string modelPrefabName => "mdlBanshee";

        public override string displayPrefabName => "BansheeDisplay";

        /// <summary>
        /// Returns the same constant, so the token keys built from this prefix share the prefix
        /// used in bodyInfo and the skill defs.
        /// </summary>
        public override string survivorTokenPrefix => BANSHEE_PREFIX;

        //information that is passed onto the body prefab
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            bodyNameToken = BANSHEE_PREFIX + "NAME",
            subtitleNameToken = BANSHEE_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texBansheeIcon"),
            bodyColor = BansheeAssets.bansheeColor,

            sortPosition = 12f,

            crosshair = CharacterAssets.LoadCrosshair("RoR2/Base/UI/SimpleDotCrosshair.prefab"),
            podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),

            damage = BansheeConfig.damage.Value,
            damageGrowth = BansheeConfig.damageGrowth.Value * BansheeConfig.damage.Value,
            attackSpeed = BansheeConfig.attackSpeed.Value,
            attackSpeedGrowth = BansheeConfig.attackSpeedGrowth.Value,
            crit = BansheeConfig.crit.Value,
            critGrowth = BansheeConfig.critGrowth.Value,

            maxHealth = BansheeConfig.maxHealth.Value,
            healthGrowth = BansheeConfig.healthGrowth.Value * BansheeConfig.maxHealth.Value,
            healthRegen = BansheeConfig.healthRegen.Value,
            regenGrowth = BansheeConfig.regenGrowth.Value * BansheeConfig.healthRegen.Value,
            shield = BansheeConfig.shield.Value,
            shieldGrowth = BansheeConfig.shieldGrowth.Value * BansheeConfig.shield.Value,

            armor = BansheeConfig.armor.Value,
            armorGrowth = BansheeConfig.armorGrowth.Value * BansheeConfig.armor.Value,

            moveSpeed = BansheeConfig.moveSpeed.Value,
            moveSpeedGrowth = BansheeConfig.moveSpeedGrowth.Value * BansheeConfig.moveSpeed.Value,
            jumpPower = BansheeConfig.jumpPower.Value,
            jumpPowerGrowth = BansheeConfig.jumpPowerGrowth.Value * BansheeConfig.jumpPower.Value,

            acceleration = BansheeConfig.acceleration.Value,

            jumpCount = BansheeConfig.jumpCount.Value,
            autoCalculateLevelStats = BansheeConfig.autoCalculateLevelStats.Value
        };

        //set in base class
        public override AssetBundle assetBundle { get; protected set; }

        //the game object of the body prefab
        public override GameObject bodyPrefab { get; protected set; }
        
        //the character body of the body prefab
        public override CharacterBody prefabCharacterBody { get; protected set; }

        //the game object of the model prefab
        public override GameObject characterModelObject { get; protected set; }

        //the character model of the model prefab
        public override CharacterModel prefabCharacterModel { get; protected set; }

        //the game object of the display prefab
        public override GameObject displayPrefab { get; protected set; }
        /// <summary>
        /// Five renderer entries, named by ChildLocator child. InitializeSkins sets default
        /// materials by index 0 to 4 in this same sequence (body, umbrella, thruster, grenade,
        /// glass), so reordering these entries means reordering those assignments too.
        /// </summary>
        public override CustomRendererInfo[] customRendererInfos => new CustomRendererInfo[]
        {
                new CustomRendererInfo
                {
                    // "Model" is the main mesh. The emote handler at the end of this file also
                    // looks up "UmbrellaModel" by name, so renaming that child affects it too.
                    childName = "Model",
                },
                new CustomRendererInfo
                {
                    childName = "UmbrellaModel",
                },
                new CustomRendererInfo
                {
                    childName = "ThrusterModel",
                },
                new CustomRendererInfo
                {
                    childName = "GrenadeModel",
                },
                new CustomRendererInfo
                {
                    childName = "GlassModel",
                }
        };

        /// <summary>
        /// This is read each time it is accessed, so it depends on BansheeUnlockables.Init having
        /// already run in InitializeCharacter.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => BansheeUnlockables.characterUnlockableDef;

        /// <summary>
        /// Each access builds a new BansheeItemDisplays instance.
        /// </summary>
        public override ItemDisplaysBase itemDisplays => new BansheeItemDisplays();

        /// <summary>
        /// Static copy of bodyPrefab, set near the end of InitializeCharacter.
        /// EmotesAPICompat.Emotes reads it when SurvivorCatalog.Init runs, which is hooked only
        /// after this is assigned.
        /// </summary>
        internal static GameObject characterPrefab;
        /// <summary>
        /// The scepter variant of the special. It stays null unless InitializeScepter ran, which
        /// needs the scepter mod to be installed.
        /// </summary>
        public static SkillDef gravityNuke;
        /// <summary>
        /// Built in AddPrimarySkills but not placed in any skill family in this file. Other code
        /// reaches it through this static field.
        /// </summary>
        public static SkillDef fireOrbSkillDef;

        /// <summary>
        /// Adds nothing to the base Initialize. Character-specific setup is in InitializeCharacter.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        //called before the character model is initialized.
        public override void InitializeCharacter()
        {
            //need the character unlockable before you initialize the survivordef
            BansheeUnlockables.Init();

            //now call the rest of the base function
            base.InitializeCharacter();

            CameraParams.InitializeParams();

            //DamageAPI
            DamageTypes.Init();

            // States, tokens and buffs are set up before the skills. BansheeBuffs receives the
            // asset bundle already assigned to this instance.
            BansheeStates.Init();
            BansheeTokens.Init();
            BansheeBuffs.Init(assetBundle);

            // The state machines are created first. The skill defs below name them by string
            // through activationStateMachineName.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster();

            // Runs after skills so the tracker, component and hitboxes are added to the finished
            // prefab.
            AdditionalBodySetup();

            characterPrefab = bodyPrefab;

            // Hooks are subscribed last. Each call to InitializeCharacter adds another
            // subscription to the static game events.
            AddHooks();
        }

        /// <summary>
        /// Copies two sound banks onto the body, adds the targeting and character components, and
        /// sets up the melee hitbox groups.
        /// </summary>
        private void AdditionalBodySetup()
        {
            AddSoundBank("RoR2/Base/Mage/MageBody.prefab");
            AddSoundBank("RoR2/Base/Merc/MercBody.prefab");
            bodyPrefab.AddComponent<BansheeTracker>();
            bodyPrefab.AddComponent<BansheeComponent>();
            AddHitboxes();
        }

        /// <summary>
        /// Loads the source body synchronously through Addressables and copies its AkBank settings
        /// onto a new AkBank on this body. It throws InvalidOperationException if the source has no
        /// AkBank. The trigger lists are copied into new lists, so later edits on either component
        /// don't touch the other, while the data field is assigned directly. The flags turn off
        /// decoding, saving decoded data, async loading and the use of another object, so the bank
        /// loads on this object with the source's triggers.
        /// </summary>
        private void AddSoundBank(string sourceBodyPath)
        {
            AkBank sourceBank = Addressables.LoadAssetAsync<GameObject>(sourceBodyPath).WaitForCompletion().GetComponent<AkBank>();
            if (!sourceBank) throw new System.InvalidOperationException("Missing soundbank component on " + sourceBodyPath + ".");
            AkBank akBank = bodyPrefab.AddComponent<AkBank>();
            akBank.triggerList = new List<int>(sourceBank.triggerList);
            akBank.data = sourceBank.data;
            akBank.useOtherObject = false;
            akBank.decodeBank = false;
            akBank.overrideLoadSetting = false;
            akBank.loadAsynchronous = false;
            akBank.saveDecodedBank = false;
            akBank.unloadTriggerList = new List<int>(sourceBank.unloadTriggerList);
        }

        /// <summary>
        /// Each group takes the same name as its single hitbox child in the model. The group names
        /// are how attack code refers to these hitboxes.
        /// </summary>
        public void AddHitboxes()
        {
            Prefabs.SetupHitBoxGroup(characterModelObject, "MeleeHitbox", new string[] { "MeleeHitbox" });
            Prefabs.SetupHitBoxGroup(characterModelObject, "MeleeDashHitbox", new string[] { "MeleeDashHitbox" });
            Prefabs.SetupHitBoxGroup(characterModelObject, "MeleeDashAltHitbox", new string[] { "MeleeDashAltHitbox" });
        }

        /// <summary>
        /// Replaces the cloned body's state machines with this character's own set.
        /// </summary>
        public override void InitializeEntityStateMachines()
        {
            //clear existing state machines from your cloned body (probably commando)
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            // "Body" is the main machine. The teleport hooks search for this exact customName to
            // detect Divebomb, and the secondary skill runs on it.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(MainState), typeof(SpawnTeleporterState));

            // "Weapon" runs the primaries, "Weapon2" runs the special, and "Dash" runs the
            // utilities. Separate machines let those skills run at the same time without
            // interrupting each other.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Dash");
            Prefabs.AddEntityStateMachine(bodyPrefab, "Umbrella");
        }

        /// <summary>
        /// BansheePassive is added before the skill families are created. AddPassiveSkills later
        /// reads the component's passiveSkillSlot family to register the passive.
        /// </summary>
        public override void InitializeSkills()
        {
            bodyPrefab.AddComponent<BansheePassive>();
            Skills.CreateSkillFamilies(bodyPrefab, true);

            //add our own
            AddPassiveSkills();
            AddPrimarySkills();
            AddSecondarySkills();
            AddUtilitySkills();
            AddSpecialSkills();

            // The scepter variant is only registered when the plugin reports the scepter mod
            // present. Otherwise gravityNuke stays null.
            if (BansheePlugin.scepterInstalled)
                InitializeScepter();
        }

        /// <summary>
        /// Turns off the SkillLocator's built-in passive entry and registers a passive SkillDef on
        /// the BansheePassive component instead. The def's activation state is Idle and names no
        /// state machine, so it mainly carries the name, description and icon.
        /// </summary>
        private void AddPassiveSkills()
        {
            BansheePassive passiveComponent = bodyPrefab.GetComponent<BansheePassive>();
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            skillLocator.passiveSkill.enabled = false;
            passiveComponent.bansheePassive = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "CYRAVIO_BANSHEE_PASSIVE_NAME",
                skillNameToken = "CYRAVIO_BANSHEE_PASSIVE_NAME",
                skillDescriptionToken = "CYRAVIO_BANSHEE_PASSIVE_DESCRIPTION",
                skillIcon = assetBundle.LoadAsset<Sprite>("texPassiveIcon"),
                keywordTokens = new string[] { },
                activationState = new SerializableEntityStateType(typeof(Idle)),
                activationStateMachineName = "",
                baseMaxStock = 1,
                baseRechargeInterval = 0f,
                beginSkillCooldownOnSkillEnd = false,
                canceledFromSprinting = false,
                forceSprintDuringState = false,
                fullRestockOnAssign = true,
                interruptPriority = InterruptPriority.Any,
                resetCooldownTimerOnUse = false,
                isCombatSkill = false,
                mustKeyPress = false,
                cancelSprintingOnActivation = false,
                rechargeStock = 1,
                requiredStock = 2,
                stockToConsume = 1
            });
            // Registers the passive into the family of the component's own slot, not a
            // SkillLocator slot.
            Skills.AddPassiveSkills(passiveComponent.passiveSkillSlot.skillFamily, new SkillDef[] { passiveComponent.bansheePassive });
        }

        /// <summary>
        /// Creates the tracker-based orb skill, stored in fireOrbSkillDef, and two stepped melee
        /// combos. Only the two combos are added to the primary family here.
        /// </summary>
        private void AddPrimarySkills()
        {
            fireOrbSkillDef = Skills.CreateSkillDef<BansheeTrackerSkillDef>(new SkillDefInfo
            {
                skillName = "FireOrb",
                skillNameToken = BANSHEE_PREFIX + "PRIMARY_WISP_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "PRIMARY_WISP_DESCRIPTION",
                keywordTokens = new string[] { Tokens.agileKeyword },
                skillIcon = assetBundle.LoadAsset<Sprite>("texPrimaryEmpowered"),
                activationState = new SerializableEntityStateType(typeof(FireOrb)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Any,
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                beginSkillCooldownOnSkillEnd = false,
                mustKeyPress = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
            });
            // The positional SkillDefInfo form only sets the name, tokens, icon, state and
            // machine. The remaining settings are assigned on the def afterwards.
            SteppedSkillDef primaryUmbrella = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "ATKUmbrella",
                BANSHEE_PREFIX + "PRIMARY_ATKUMBRELLA_NAME",
                BANSHEE_PREFIX + "PRIMARY_ATKUMBRELLA_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texPrimaryIcon"),
                new SerializableEntityStateType(typeof(SlashCombo)),
                "Weapon"));
            // The combo cycles through three steps. If the skill isn't used again within 0.1 s of
            // a step ending, it returns to the first step.
            primaryUmbrella.stepCount = 3;
            primaryUmbrella.stepGraceDuration = 0.1f;
            primaryUmbrella.keywordTokens = new string[] { Tokens.omenKeyword };
            primaryUmbrella.cancelSprintingOnActivation = true;
            SteppedSkillDef primaryUmbrellaAlt = Skills.CreateSkillDef<SteppedSkillDef>(new SkillDefInfo(
                "THRSTUmbrella",
                BANSHEE_PREFIX + "PRIMARY_THRSTUMBRELLA_NAME",
                BANSHEE_PREFIX + "PRIMARY_THRSTUMBRELLA_DESCRIPTION",
                assetBundle.LoadAsset<Sprite>("texPrimaryIcon2"),
                new SerializableEntityStateType(typeof(SlashComboAlt)),
                "Weapon"));
            primaryUmbrellaAlt.stepCount = 3;
            primaryUmbrellaAlt.stepGraceDuration = 0.1f;
            primaryUmbrellaAlt.keywordTokens = new string[] { Tokens.omenKeyword };
            primaryUmbrellaAlt.cancelSprintingOnActivation = true;
            Skills.AddPrimarySkills(bodyPrefab, new SkillDef[] { primaryUmbrella, primaryUmbrellaAlt });
        }

        /// <summary>
        /// A dive on the "Body" machine with up to 10 stocks. requiredStock 1 with stockToConsume 0
        /// means activation needs a stock but doesn't spend one on use.
        /// beginSkillCooldownOnSkillEnd delays recharge until the state ends. Stock changes are
        /// synced to clients from DevilOrb_OnArrival.
        /// </summary>
        private void AddSecondarySkills()
        {
            DivebombSkillDef secondaryUmbrella = Skills.CreateSkillDef<DivebombSkillDef>(new SkillDefInfo
            {
                skillName = "DiveBomb",
                skillNameToken = BANSHEE_PREFIX + "SECONDARY_DIVE_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "SECONDARY_DIVE_DESCRIPTION",
                keywordTokens = new string[] { Tokens.aerodynamicKeyword },
                skillIcon = assetBundle.LoadAsset<Sprite>("texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(Divebomb)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseMaxStock = 10,
                baseRechargeInterval = 5,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 0,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = false,
                beginSkillCooldownOnSkillEnd = true,
                mustKeyPress = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });
            Skills.AddSecondarySkills(bodyPrefab, new SkillDef[] { secondaryUmbrella });
        }

        /// <summary>
        /// Two dash variants on the "Dash" machine. The first has 2 charges on a 5 s recharge and
        /// forces sprint during its state. The second has 1 charge on a 10 s recharge. Both need a
        /// fresh key press (mustKeyPress) to fire.
        /// </summary>
        private void AddUtilitySkills()
        {
            SkillDef utilityThruster = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "HDNThrusters",
                skillNameToken = BANSHEE_PREFIX + "UTILITY_THRUST_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "UTILITY_THRUST_DESCRIPTION",
                keywordTokens = new string[] { Tokens.omenKeyword },
                skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(Thruster)),
                activationStateMachineName = "Dash",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 5f,
                baseMaxStock = 2,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = true,
            });
            SkillDef utilitySuperThruster = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "EXPThruster",
                skillNameToken = BANSHEE_PREFIX + "UTILITY_SUPERTHRUST_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "UTILITY_SUPERTHRUST_DESCRIPTION",
                keywordTokens = new string[] { Tokens.omenKeyword },
                skillIcon = assetBundle.LoadAsset<Sprite>("texUtilityIcon2"),
                activationState = new SerializableEntityStateType(typeof(SuperThruster)),
                activationStateMachineName = "Dash",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = 10f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            Skills.AddUtilitySkills(bodyPrefab, new SkillDef[] { utilityThruster, utilitySuperThruster });
        }

        /// <summary>
        /// The grenade runs on "Weapon2", so it can be thrown while a primary combo holds "Weapon".
        /// Its Skill interrupt priority is lower than the PrioritySkill used by the dive and
        /// dashes.
        /// </summary>
        private void AddSpecialSkills()
        {
            SkillDef specialCalamitas = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "CALGrenade",
                skillNameToken = BANSHEE_PREFIX + "SPECIAL_CALAMITAS_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "SPECIAL_CALAMITAS_DESCRIPTION",
                keywordTokens = new string[] { },
                skillIcon = assetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ThrowGravityBomb)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 7f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
                autoHandleLuminousShot = true,
            });
            Skills.AddSpecialSkills(bodyPrefab, new SkillDef[] { specialCalamitas });
        }

        /// <summary>
        /// Builds a copy of the special that differs only in name, tokens and activation state
        /// (ScepterGravityBomb). AncientScepter then swaps it in for variant 0 of this body's
        /// special family, which holds the one def added by AddSpecialSkills.
        /// </summary>
        private void InitializeScepter()
        {
            gravityNuke = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "Calamitas",
                skillNameToken = BANSHEE_PREFIX + "SPECIAL_SCEP_CALAMITAS_NAME",
                skillDescriptionToken = BANSHEE_PREFIX + "SPECIAL_SCEP_CALAMITAS_DESCRIPTION",
                keywordTokens = new string[] { },
                skillIcon = assetBundle.LoadAsset<Sprite>("texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ScepterGravityBomb)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = 7f,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                resetCooldownTimerOnUse = false,
                fullRestockOnAssign = true,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                beginSkillCooldownOnSkillEnd = false,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false,
                autoHandleLuminousShot = true,
            });
            AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance.RegisterScepterSkill(gravityNuke, bodyName, SkillSlot.Special, 0);
        }

        /// <summary>
        /// Builds a single default skin from the model's base renderer infos and adds a
        /// ModelSkinController to the model, whose skins array holds only that skin.
        /// </summary>
        public override void InitializeSkins()
        {

            ModelSkinController skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            CharacterModel.RendererInfo[] defaultRendererInfos = prefabCharacterModel.baseRendererInfos;

            List<SkinDef> skins = new List<SkinDef>();

            // The skin icon is built from four colours, the first being the shared character
            // colour.
            SkinDef defaultSkin = Modules.Skins.CreateSkinDef("DEFAULT_SKIN",
                R2API.Skins.CreateSkinIcon(BansheeAssets.bansheeColor, new Color(0.2f, 0.11372549f, 0.12941177f), new Color(0.105882354f, 0.105882354f, 0.1254902f), new Color(0.25882354f, 0.27058825f, 0.35686275f)),
                defaultRendererInfos,
                prefabCharacterModel.gameObject);

            // Five mesh names are passed in the same order as the renderer infos they replace.
            defaultSkin.meshReplacements = Modules.Skins.getMeshReplacements(assetBundle, defaultRendererInfos, "BansheeBody", "Umbrella", "Thrusters", "Grenade", "GrenadeGlass");

            // Indices 0 to 3 get materials created with the same arguments and tint, differing
            // only by material name.
            defaultSkin.rendererInfos[0].defaultMaterial = BansheeAssets.CreateMaterial("matBanshee", 1, new Color(0.5686275f, 0.4745098f, 0.7254902f));
            defaultSkin.rendererInfos[1].defaultMaterial = BansheeAssets.CreateMaterial("matUmbrella", 1, new Color(0.5686275f, 0.4745098f, 0.7254902f));
            defaultSkin.rendererInfos[2].defaultMaterial = BansheeAssets.CreateMaterial("matThruster", 1, new Color(0.5686275f, 0.4745098f, 0.7254902f));
            defaultSkin.rendererInfos[3].defaultMaterial = BansheeAssets.CreateMaterial("matGrenade", 1, new Color(0.5686275f, 0.4745098f, 0.7254902f));
            // The glass material is loaded as-is from BansheeAssets.mainAssetBundle instead of
            // being created with a tint.
            defaultSkin.rendererInfos[4].defaultMaterial = Materials.LoadMaterial(BansheeAssets.mainAssetBundle, "matGlass");

            skins.Add(defaultSkin);

            skinController.skins = skins.ToArray();
        }

        /// <summary>
        /// Builds the AI master for this body under masterName.
        /// </summary>
        public override void InitializeCharacterMaster()
        {
            BansheeAI.Init(bodyPrefab, masterName);
        }

        /// <summary>
        /// Subscribes four MonoMod On hooks. Each one calls the original method and adds behaviour
        /// for this body, or in the catalog hook, for the emotes import.
        /// </summary>
        private void AddHooks()
        {
            On.RoR2.Orbs.DevilOrb.OnArrival += DevilOrb_OnArrival;
            On.RoR2.MapZone.TeleportBody += MapZone_TeleportBody;
            On.RoR2.TeleportHelper.TeleportBody_CharacterBody_Vector3 += TeleportHelper_TeleportBody_CharacterBody_Vector3;
            On.RoR2.SurvivorCatalog.Init += SurvivorCatalog_Init;
        }

        /// <summary>
        /// Runs the original catalog setup first and only then imports emotes. EmotesAPI types are
        /// touched only inside the nested class, and only when the plugin reports the mod
        /// installed.
        /// </summary>
        private void SurvivorCatalog_Init(On.RoR2.SurvivorCatalog.orig_Init orig)
        {
            orig.Invoke();
            if (BansheePlugin.emotesInstalled)
            {
                BansheeSurvivor.EmotesAPICompat.Emotes();
            }
        }

        /// <summary>
        /// When a Banshee's DevilOrb begins, its travel time is scaled by the secondary skill's
        /// cooldown modifiers, never going below 0.5 s before the penalty is added. Example:
        /// duration 2, cooldownScale 0.5, flat reduction 0.3, penalty 0 gives max(0.5, 0.7) = 0.7,
        /// then min(2, 0.7) = 0.7. With flat reduction 2, the max clamps to 0.5. The penalty is
        /// added after the min, so the result can exceed the original duration.
        /// </summary>
        private void DevilOrb_Begin(On.RoR2.Orbs.DevilOrb.orig_Begin orig, DevilOrb self)
        {
            orig.Invoke(self);
            CharacterBody body = self.attacker.GetComponent<CharacterBody>();
            if (body && body.bodyIndex == BodyCatalog.FindBodyIndex("BansheeBody"))
            {
                GenericSkill genericSkill = body.skillLocator.secondary;
                self.duration = Mathf.Min(self.duration, Mathf.Max(0.5f, self.duration * genericSkill.cooldownScale - genericSkill.flatCooldownReduction)) + genericSkill.temporaryCooldownPenalty;
            }
        }

        /// <summary>
        /// Before the game moves a body that left the map zone, checks whether a Banshee's "Body"
        /// machine is in Divebomb and lets the dive react first through OutOfBounds. The original
        /// teleport always runs afterwards.
        /// </summary>
        private void MapZone_TeleportBody(On.RoR2.MapZone.orig_TeleportBody orig, MapZone self, CharacterBody characterBody)
        {
            if (characterBody.bodyIndex == BodyCatalog.FindBodyIndex("BansheeBody"))
            {
                EntityStateMachine machine = null;
                EntityStateMachine[] machines = characterBody.gameObject.GetComponents<EntityStateMachine>();
                for (int i = 0; i < machines.Length; i++)
                {
                    if (machines[i].customName == "Body")
                    {
                        machine = machines[i];
                        break;
                    }
                }
                // The check is an exact type match, so a state deriving from Divebomb would not
                // trigger OutOfBounds.
                if (machine && machine.state.GetType() == typeof(Divebomb))
                {
                    Divebomb divebomb = (Divebomb)machine.state;
                    divebomb.OutOfBounds();
                }
            }
            orig.Invoke(self, characterBody);
        }

        /// <summary>
        /// During a dive, the teleport target is raised by one unit. For example, a target foot
        /// position of (10, 0, 5) becomes (10, 1, 5) before the original method runs.
        /// </summary>
        private void TeleportHelper_TeleportBody_CharacterBody_Vector3(On.RoR2.TeleportHelper.orig_TeleportBody_CharacterBody_Vector3 orig, CharacterBody body, Vector3 targetFootPosition)
        {
            if (body.bodyIndex == BodyCatalog.FindBodyIndex("BansheeBody"))
            {
                EntityStateMachine machine = null;
                EntityStateMachine[] machines = body.gameObject.GetComponents<EntityStateMachine>();
                for (int i = 0; i < machines.Length; i++)
                {
                    if (machines[i].customName == "Body")
                    {
                        machine = machines[i];
                        break;
                    }
                }
                if (machine && machine.state.GetType() == typeof(Divebomb))
                {
                    targetFootPosition += new Vector3(0f,1f,0f);
                }
            }
            orig.Invoke(body, targetFootPosition);
        }

        /// <summary>
        /// After an orb arrives, a Banshee attacker with a NetworkIdentity sends a
        /// SyncSecondaryStock message with its netId to clients. A missing attacker, a non-Banshee
        /// body or a missing NetworkIdentity sends nothing.
        /// </summary>
        private void DevilOrb_OnArrival(On.RoR2.Orbs.DevilOrb.orig_OnArrival orig, DevilOrb self)
        {
            orig.Invoke(self);
            CharacterBody body = self.attacker ? self.attacker.GetComponent<CharacterBody>() : null;
            if (body && body.bodyIndex == BodyCatalog.FindBodyIndex("BansheeBody"))
            {
                NetworkIdentity networkIdentity = body.GetComponent<NetworkIdentity>();
                if (!networkIdentity) return;
                new SyncSecondaryStock(networkIdentity.netId).Send(R2API.Networking.NetworkDestination.Clients);
            }
        }

        /// <summary>
        /// Keeps every EmotesAPI reference inside these methods. NoInlining stops the JIT from
        /// pulling them into callers, so the EmotesAPI types are only resolved when these methods
        /// actually run.
        /// </summary>
        public static class EmotesAPICompat
        {
            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            public static void Emotes()
            {
                // Loads the emote skeleton from mainAssetBundle and attaches it to
                // characterPrefab, which InitializeCharacter has set by the time
                // SurvivorCatalog.Init fires.
                var assetBundle = BansheeAssets.mainAssetBundle;
                var skele = assetBundle.LoadAsset<GameObject>("banshee_emoteskeleton");
                CustomEmotesAPI.ImportArmature(BansheeSurvivor.characterPrefab, skele);
                // Subscribes once per Emotes call. A second call would add a second handler.
                CustomEmotesAPI.animChanged += CustomEmotesAPI_animChanged;
            }

            [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
            private static void CustomEmotesAPI_animChanged(string newAnimation, BoneMapper mapper)
            {
                if (newAnimation != "none")
                {
                    if (mapper.transform.name == "banshee_emoteskeleton")
                    {
                        mapper.transform.parent.GetComponent<ChildLocator>().FindChild("UmbrellaModel").gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (mapper.transform.name == "banshee_emoteskeleton")
                    {
                        mapper.transform.parent.GetComponent<ChildLocator>().FindChild("UmbrellaModel").gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
