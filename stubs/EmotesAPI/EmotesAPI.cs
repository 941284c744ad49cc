// Stand-in for the emotes mod (EmotesAPI): importing an armature under a body's model and telling
// listeners when an emote starts. Written from this plug-in's callers; not that mod's code.
using BepInEx;
using UnityEngine;

namespace EmotesAPI
{
    public class BoneMapper : MonoBehaviour { }

    /// <summary>The emotes mod: imports an armature under a body's model and tells listeners when an emote starts.</summary>
    [BepInPlugin("com.weliveinasociety.CustomEmotesAPI", "Custom Emotes API", "1.0.0")]
    public class CustomEmotesAPI : BaseUnityPlugin
    {
        public delegate void AnimationChanged(string newAnimation, BoneMapper mapper);
        public static event AnimationChanged animChanged;

        public static void ImportArmature(GameObject bodyPrefab, GameObject rigToAnimate, int meshPos = 0, bool hideMeshes = true)
        {
            Transform model = bodyPrefab.GetComponent<global::RoR2.ModelLocator>().modelTransform;
            GameObject rig = UnityEngine.Object.Instantiate(rigToAnimate, model, false);
            rig.name = rigToAnimate.name;
            rig.AddComponent<BoneMapper>();
        }

        /// <summary>Plays an emote ("none" stops it) on the mapper: every listener hears of it.</summary>
        public static void PlayAnimation(string animationName, BoneMapper mapper) => animChanged?.Invoke(animationName, mapper);

        internal static void Reset() => animChanged = null;
    }
}
