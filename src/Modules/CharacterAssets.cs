/*
 * Helpers that load a named asset bundle from beside the plug-in, a crosshair prefab by
 * Addressables key, and a material from a given bundle.
 */
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace BansheeMod.Modules
{
    internal static class CharacterAssets
    {
        /// <summary>Loads the bundle from the AssetBundles folder beside the plug-in.</summary>
        internal static AssetBundle LoadAssetBundle(string bundleName)
        {
            string path = Path.Combine(Path.GetDirectoryName(BansheePlugin.instance.Info.Location), "AssetBundles", bundleName);
            AssetBundle bundle = AssetBundle.LoadFromFile(path);
            // If the file is missing, the full path is logged and null is returned, so callers
            // must handle a null bundle.
            if (!bundle) Log.Error("Asset bundle not found: " + path);
            return bundle;
        }

        internal static GameObject LoadCrosshair(string crosshairKey)
        {
            // WaitForCompletion blocks until the asset has loaded and then returns it.
            return Addressables.LoadAssetAsync<GameObject>(crosshairKey).WaitForCompletion();
        }
    }

    internal static class Materials
    {
        internal static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            // Unity returns null when the bundle has no material with that name.
            return assetBundle.LoadAsset<Material>(materialName);
        }
    }
}
