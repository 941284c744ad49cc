/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using BansheeMod.BansheeCharacter;
using BansheeMod.Modules;

namespace BansheeMod.BansheeCharacter.Components
{
    public class BansheeCSS : MonoBehaviour
    {
    }
}
