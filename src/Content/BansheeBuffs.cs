/*
 * Provides an empty Init entry point that accepts an asset bundle and registers nothing.
 */
using BepInEx.Configuration;
using R2API;
using RoR2;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BansheeMod.BansheeCharacter.Content
{
    public static class BansheeBuffs
    {
        public static void Init(AssetBundle assetBundle)
        {
        }
    }
}
