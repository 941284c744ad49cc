/*
 * Init forwards to a private Hook method whose body is empty, so neither one adds anything.
 */
using BansheeMod.Modules;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using static R2API.DamageTypeAPI;
namespace BansheeMod.BansheeCharacter.Content {
    public static class DamageTypes {
        internal static void Init() {
            Hook();
            
        }

        private static void Hook() {
        }
    }
}
