/*
 * A staging area between the plug-in and the game's content system. Content's helpers create defs
 * and append them, like the given prefabs, to static lists on ContentPacks. ContentPacks registers
 * itself as a provider. In LoadStaticContentAsync it moves every list into its ContentPack and
 * empties them, and GenerateContentPackAsync copies that pack out. Anything added after
 * LoadStaticContentAsync stays in the lists and is not in the pack it filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace BansheeMod.Modules
{
    internal static class Content
    {
        internal static void AddCharacterBodyPrefab(GameObject bodyPrefab) => ContentPacks.bodyPrefabs.Add(bodyPrefab);

        internal static void AddMasterPrefab(GameObject masterPrefab) => ContentPacks.masterPrefabs.Add(masterPrefab);

        internal static void AddProjectilePrefab(GameObject projectilePrefab) => ContentPacks.projectilePrefabs.Add(projectilePrefab);

        internal static void AddSurvivorDef(SurvivorDef survivorDef) => ContentPacks.survivorDefs.Add(survivorDef);

        internal static void AddSkillDef(SkillDef skillDef) => ContentPacks.skillDefs.Add(skillDef);

        internal static void AddSkillFamily(SkillFamily skillFamily) => ContentPacks.skillFamilies.Add(skillFamily);

        internal static void AddEntityState(Type entityState) => ContentPacks.entityStates.Add(entityState);

        internal static void CreateSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, string tokenPrefix, UnlockableDef unlockableDef, float sortPosition)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            // Every "Body" in the prefab name is removed, so "BansheeBody" becomes "Banshee".
            survivorDef.cachedName = bodyPrefab.name.Replace("Body", "");
            // Suffixes are joined with no separator. The prefix "X_" gives "X_NAME" and
            // "X_DESCRIPTION", so the prefix must carry its own underscore.
            survivorDef.displayNameToken = tokenPrefix + "NAME";
            survivorDef.descriptionToken = tokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = tokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = tokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;
            AddSurvivorDef(survivorDef);
        }

        internal static UnlockableDef CreateAndAddUnlockableDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;
            // The def is only queued here, like the defs made by the other helpers.
            ContentPacks.unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }

        internal static EffectDef CreateAndAddEffectDef(GameObject effectPrefab)
        {
            EffectDef effectDef = new EffectDef(effectPrefab);
            ContentPacks.effectDefs.Add(effectDef);
            return effectDef;
        }

        internal static NetworkSoundEventDef CreateAndAddNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef networkSoundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            networkSoundEventDef.eventName = eventName;
            ContentPacks.networkSoundEventDefs.Add(networkSoundEventDef);
            return networkSoundEventDef;
        }
    }

    /// <summary>
    /// The content pack provider the game collects. What the plug-in added is handed over to the
    /// pack when the game asks for it.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        internal static List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        internal static List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
        internal static List<Type> entityStates = new List<Type>();
        internal static List<EffectDef> effectDefs = new List<EffectDef>();
        internal static List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => BansheePlugin.MODUID;

        public void Initialize()
        {
            // Each call adds another subscription, so calling Initialize twice would offer this
            // provider twice.
            ContentManager.collectContentPackProviders += (addContentPackProvider) => addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            contentPack.identifier = identifier;
            // Take moves the items and then empties each list. A later call would add only what
            // was queued since, never duplicates.
            contentPack.bodyPrefabs.Add(Take(bodyPrefabs));
            contentPack.masterPrefabs.Add(Take(masterPrefabs));
            contentPack.projectilePrefabs.Add(Take(projectilePrefabs));
            contentPack.survivorDefs.Add(Take(survivorDefs));
            contentPack.unlockableDefs.Add(Take(unlockableDefs));
            contentPack.skillDefs.Add(Take(skillDefs));
            contentPack.skillFamilies.Add(Take(skillFamilies));
            contentPack.entityStateTypes.Add(Take(entityStates));
            contentPack.effectDefs.Add(Take(effectDefs));
            contentPack.networkSoundEventDefs.Add(Take(networkSoundEventDefs));
            args.ReportProgress(1f);
            yield break;
        }

        private static T[] Take<T>(List<T> list)
        {
            // The array is built before Clear, so it keeps the items that Clear removes from the
            // list.
            T[] items = list.ToArray();
            list.Clear();
            return items;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // The pack filled during static loading is copied into the game's output pack.
            ContentPack.Copy(contentPack, args.output);
            args.ReportProgress(1f);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            // There is nothing left to do after generation, so progress is simply reported as
            // complete.
            args.ReportProgress(1f);
            yield break;
        }
    }
}
