/*
 * BepInEx entry point. Awake stores the plug-in instance, connects the logger and records whether
 * two optional plug-ins are loaded. It then builds the config, assets, tokens and survivor,
 * registers a network message and registers the content pack provider. The soft dependencies let
 * those plug-ins load first when present, so the lookups in Awake can find them.
 */
using BansheeMod.BansheeCharacter;
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.Modules;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using R2API.Networking;

namespace BansheeMod
{
    [BepInDependency(scepterGUID, DependencyFlags.SoftDependency)]
    [BepInDependency(emotesGUID, DependencyFlags.SoftDependency)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class BansheePlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.Cyravio.Banshee";
        public const string MODNAME = "Banshee";
        public const string MODVERSION = "1.0.0";
        private const string scepterGUID = "com.DestroyedClone.AncientScepter";
        private const string emotesGUID = "com.weliveinasociety.CustomEmotesAPI";

        public static BansheePlugin instance;
        public static bool scepterInstalled;
        public static bool emotesInstalled;

        private void Awake()
        {
            // This is set first because later steps read it, such as the asset bundle path from
            // Info.Location and config entries from Config.
            instance = this;
            Log.Init(Logger);
            scepterInstalled = Chainloader.PluginInfos.ContainsKey(scepterGUID);
            emotesInstalled = Chainloader.PluginInfos.ContainsKey(emotesGUID);

            BansheeConfig.Init();
            BansheeAssets.Init();
            // The keyword texts go in before the survivor prints its tokens to Banshee.txt.
            Tokens.AddKeywordTokens();
            new BansheeSurvivor().Initialize();
            NetworkingAPI.RegisterMessageType<SyncSecondaryStock>();

            // This comes last. The provider moves what earlier steps queued into the game's
            // content pack, so it must see all of it.
            new ContentPacks().Initialize();
        }
    }

    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        /// <summary>
        /// logSource is null until Init runs, so any Error call before Awake's Init would fail.
        /// </summary>
        internal static void Error(object data) => logSource.LogError(data);
    }
}
