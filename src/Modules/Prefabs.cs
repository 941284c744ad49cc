/*
 * Builds a new character body prefab by cloning the game's commando body and offers helpers that
 * finish it. CreateBodyPrefab swaps in the given model, copies the BodyInfo tokens and stats, ties
 * the model's hurt boxes and CharacterModel to the clone, and registers it through Content.
 * SetupCharacterModel reads the ModelLocator.modelTransform that CreateBodyPrefab sets, so it has
 * to run after it. ClearEntityStateMachines removes every machine on the root, so it belongs
 * before the AddEntityStateMachine calls.
 */
using System;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using BansheeMod.Modules.Characters;

namespace BansheeMod.Modules
{
    internal static class Prefabs
    {
        /// <summary>
        /// Clones the game's commando body under the new name, puts the model in place of its own
        /// and gives the body the stats of the body info.
        /// </summary>
        internal static GameObject CreateBodyPrefab(GameObject modelPrefab, BodyInfo bodyInfo)
        {
            GameObject clone = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            // The clone keeps the commando's components, which the lines below fetch with
            // GetComponent and rewire. Its name is bodyInfo.bodyName.
            GameObject bodyPrefab = PrefabAPI.InstantiateClone(clone, bodyInfo.bodyName);

            Transform modelBase = bodyPrefab.transform.Find("ModelBase");
            // Counting down keeps each index valid while children are destroyed: with three
            // children it removes 2, then 1, then 0.
            for (int i = modelBase.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(modelBase.GetChild(i).gameObject);
            }
            // Passing false keeps the model's local pose relative to ModelBase. Instantiate adds
            // "(Clone)" to the name, which the next line removes.
            GameObject model = UnityEngine.Object.Instantiate(modelPrefab, modelBase, false);
            model.name = modelPrefab.name;

            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase;
            bodyPrefab.GetComponent<CharacterDirection>().targetTransform = modelBase;

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;

            body.baseDamage = bodyInfo.damage;
            body.levelDamage = bodyInfo.damageGrowth;
            body.baseAttackSpeed = bodyInfo.attackSpeed;
            body.levelAttackSpeed = bodyInfo.attackSpeedGrowth;
            body.baseCrit = bodyInfo.crit;
            body.levelCrit = bodyInfo.critGrowth;
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.levelMaxHealth = bodyInfo.healthGrowth;
            body.baseRegen = bodyInfo.healthRegen;
            body.levelRegen = bodyInfo.regenGrowth;
            body.baseMaxShield = bodyInfo.shield;
            body.levelMaxShield = bodyInfo.shieldGrowth;
            body.baseArmor = bodyInfo.armor;
            body.levelArmor = bodyInfo.armorGrowth;
            body.baseMoveSpeed = bodyInfo.moveSpeed;
            body.levelMoveSpeed = bodyInfo.moveSpeedGrowth;
            body.baseJumpPower = bodyInfo.jumpPower;
            body.levelJumpPower = bodyInfo.jumpPowerGrowth;
            body.baseAcceleration = bodyInfo.acceleration;
            body.baseJumpCount = bodyInfo.jumpCount;
            body.autoCalculateLevelStats = bodyInfo.autoCalculateLevelStats;

            // The model prefab must carry a HurtBoxGroup. Each hurt box is pointed at the clone's
            // HealthComponent, so hits on the new model reach the body's health.
            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            foreach (HurtBox hurtBox in hurtBoxGroup.hurtBoxes)
            {
                hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
                hurtBox.hurtBoxGroup = hurtBoxGroup;
            }
            model.GetComponent<CharacterModel>().body = body;

            Content.AddCharacterBodyPrefab(bodyPrefab);
            return bodyPrefab;
        }

        /// <summary>The character model's renderers, in the order of the given infos, found through its child locator.</summary>
        internal static CharacterModel SetupCharacterModel(GameObject bodyPrefab, CustomRendererInfo[] customInfos)
        {
            // Each info's childName must be found by the model's ChildLocator and must carry a
            // Renderer. The array keeps the order of customInfos, and Skins.getMeshReplacements
            // pairs meshes with these renderers by that position. Reading sharedMaterial makes no
            // per-renderer copy of the material.
            CharacterModel characterModel = bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
            ChildLocator childLocator = characterModel.GetComponent<ChildLocator>();
            characterModel.baseRendererInfos = customInfos.Select(info =>
            {
                Renderer renderer = childLocator.FindChild(info.childName).GetComponent<Renderer>();
                return new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial };
            }).ToArray();
            return characterModel;
        }

        internal static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayPrefabName)
        {
            // Loads the named asset from the bundle and clones it under the same name. The false
            // third argument is R2API's network-registration flag, which CreateBodyPrefab's call
            // leaves at its default.
            return PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(displayPrefabName), displayPrefabName, false);
        }

        internal static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // GetComponents looks only at the root object, which is where AddEntityStateMachine
            // puts its machines.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                UnityEngine.Object.DestroyImmediate(machine);
            }
        }

        internal static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            return AddEntityStateMachine(bodyPrefab, machineName, mainStateType, initialStateType);
        }

        /// <summary>A machine that starts in, and returns to, the given states (Idle when none are given).</summary>
        internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType = null, Type initialStateType = null)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            // With mainStateType X and no initial type, the machine starts and rests in X. With
            // neither type, both are Idle. With only an initial type Y, it starts in Y and returns
            // to Idle.
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initialStateType ?? mainStateType ?? typeof(Idle));
            return machine;
        }

        /// <summary>Groups the named children of the model, each given a hit box, under the group name.</summary>
        internal static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, string[] hitboxChildNames)
        {
            // The model prefab needs a ChildLocator that knows every name. A child that already
            // has a HitBox keeps it, so a child named in two groups shares one HitBox.
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitboxChildNames.Select(childName =>
            {
                Transform child = childLocator.FindChild(childName);
                return child.GetComponent<HitBox>() ?? child.gameObject.AddComponent<HitBox>();
            }).ToArray();
        }
    }
}
