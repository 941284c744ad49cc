/*
 * Makes four camera parameter assets, each keyed by a BansheeCameraParams value, and stores them
 * in a shared dictionary. It then gives the survivor's body prefab the default set. This must run
 * after the survivor is built, because it reads the survivor instance's body prefab.
 */
using System.Collections.Generic;
using BansheeMod.BansheeCharacter;
using BansheeMod.Modules.Characters;
using RoR2;
using UnityEngine;

namespace BansheeMod.Modules
{
    internal static class CameraParams
    {
        internal static Dictionary<BansheeCameraParams, CharacterCameraParams> cameraParams;

        /// <summary>Builds the camera params for each BansheeCameraParams value and gives the body the default ones.</summary>
        internal static void InitializeParams()
        {
            cameraParams = new Dictionary<BansheeCameraParams, CharacterCameraParams>
            {
                [BansheeCameraParams.DEFAULT] = NewCameraParams("ccpBansheeDefault", 1.37f, new Vector3(0f, 0f, -12f)),
                [BansheeCameraParams.LAST_BREATH] = NewCameraParams("ccpBansheeLastBreath", 1.37f, new Vector3(0f, 0f, -6f)),
                [BansheeCameraParams.AIM_SNIPER] = NewCameraParams("ccpBansheeAimSniper", 0.5f, new Vector3(0f, 0f, -3f)),
                [BansheeCameraParams.EMOTE] = NewCameraParams("ccpBansheeEmote", 1.37f, new Vector3(0f, 0f, -10f)),
            };
            // This needs CharacterBase<BansheeSurvivor>.instance set and its body prefab carrying
            // a CameraTargetParams. Otherwise it throws.
            CharacterBase<BansheeSurvivor>.instance.bodyPrefab.GetComponent<CameraTargetParams>().cameraParams = cameraParams[BansheeCameraParams.DEFAULT];
        }

        private static CharacterCameraParams NewCameraParams(string name, float pivotVerticalOffset, Vector3 idealLocalCameraPos)
        {
            // Only the name, pivot height and camera position are set; every other field keeps its
            // default. A more negative z puts the camera farther behind the pivot, from -3 when
            // aiming to -12 by default.
            CharacterCameraParams newParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            newParams.name = name;
            newParams.pivotVerticalOffset = pivotVerticalOffset;
            newParams.idealLocalCameraPos = idealLocalCameraPos;
            return newParams;
        }
    }
}
