// Stand-in for MMHOOK's On.* hooks: each hooked method of the game's stand-ins runs through the chain
// of handlers added to its event. Written from this plug-in's callers; not MMHOOK's code.
using System;
using UnityEngine;

namespace Stubs
{
    /// <summary>Runs a hook chain: the hook added last is called first, each with the next as its orig.</summary>
    internal static class Hooks
    {
        internal static TOrig Chain<TOrig, THook>(THook hooks, TOrig original, Func<THook, TOrig, TOrig> bind) where TOrig : Delegate where THook : Delegate
        {
            TOrig call = original;
            if (hooks != null) foreach (THook hook in hooks.GetInvocationList()) call = bind(hook, call);
            return call;
        }
    }
}

namespace On.RoR2.Orbs
{
    using Stubs;
    public static class DevilOrb
    {
        public delegate void orig_Begin(global::RoR2.Orbs.DevilOrb self);
        public delegate void hook_Begin(orig_Begin orig, global::RoR2.Orbs.DevilOrb self);
        public delegate void orig_OnArrival(global::RoR2.Orbs.DevilOrb self);
        public delegate void hook_OnArrival(orig_OnArrival orig, global::RoR2.Orbs.DevilOrb self);
        public static event hook_Begin Begin;
        public static event hook_OnArrival OnArrival;
        internal static void CallBegin(global::RoR2.Orbs.DevilOrb self) =>
            Hooks.Chain<orig_Begin, hook_Begin>(Begin, s => s.OriginalBegin(), (h, next) => s => h(next, s))(self);
        internal static void CallOnArrival(global::RoR2.Orbs.DevilOrb self) =>
            Hooks.Chain<orig_OnArrival, hook_OnArrival>(OnArrival, s => s.OriginalOnArrival(), (h, next) => s => h(next, s))(self);
        internal static void Reset() { Begin = null; OnArrival = null; }
    }
}

namespace On.RoR2
{
    using Stubs;
    public static class MapZone
    {
        public delegate void orig_TeleportBody(global::RoR2.MapZone self, global::RoR2.CharacterBody characterBody);
        public delegate void hook_TeleportBody(orig_TeleportBody orig, global::RoR2.MapZone self, global::RoR2.CharacterBody characterBody);
        public static event hook_TeleportBody TeleportBody;
        internal static void CallTeleportBody(global::RoR2.MapZone self, global::RoR2.CharacterBody body) =>
            Hooks.Chain<orig_TeleportBody, hook_TeleportBody>(TeleportBody, (s, b) => s.TeleportBodyOriginal(b), (h, next) => (s, b) => h(next, s, b))(self, body);
        internal static void Reset() => TeleportBody = null;
    }

    public static class TeleportHelper
    {
        public delegate void orig_TeleportBody_CharacterBody_Vector3(global::RoR2.CharacterBody body, Vector3 targetFootPosition);
        public delegate void hook_TeleportBody_CharacterBody_Vector3(orig_TeleportBody_CharacterBody_Vector3 orig, global::RoR2.CharacterBody body, Vector3 targetFootPosition);
        public static event hook_TeleportBody_CharacterBody_Vector3 TeleportBody_CharacterBody_Vector3;
        internal static void CallTeleportBody_CharacterBody_Vector3(global::RoR2.CharacterBody body, Vector3 position) =>
            Hooks.Chain<orig_TeleportBody_CharacterBody_Vector3, hook_TeleportBody_CharacterBody_Vector3>(TeleportBody_CharacterBody_Vector3,
                global::RoR2.TeleportHelper.TeleportBodyOriginal, (h, next) => (b, p) => h(next, b, p))(body, position);
        internal static void Reset() => TeleportBody_CharacterBody_Vector3 = null;
    }

    public static class SurvivorCatalog
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);
        public static event hook_Init Init;
        internal static void CallInit() => Hooks.Chain<orig_Init, hook_Init>(Init, global::RoR2.SurvivorCatalog.InitOriginal, (h, next) => () => h(next))();
        internal static void Reset() => Init = null;
    }

    public static class CharacterMotor
    {
        public delegate void orig_OnLeaveStableGround(global::RoR2.CharacterMotor self);
        public delegate void hook_OnLeaveStableGround(orig_OnLeaveStableGround orig, global::RoR2.CharacterMotor self);
        public delegate void orig_OnLanded(global::RoR2.CharacterMotor self);
        public delegate void hook_OnLanded(orig_OnLanded orig, global::RoR2.CharacterMotor self);
        public static event hook_OnLeaveStableGround OnLeaveStableGround;
        public static event hook_OnLanded OnLanded;
        internal static void CallOnLeaveStableGround(global::RoR2.CharacterMotor self) =>
            Hooks.Chain<orig_OnLeaveStableGround, hook_OnLeaveStableGround>(OnLeaveStableGround, s => s.OnLeaveStableGround(), (h, next) => s => h(next, s))(self);
        internal static void CallOnLanded(global::RoR2.CharacterMotor self) =>
            Hooks.Chain<orig_OnLanded, hook_OnLanded>(OnLanded, s => s.OnLanded(), (h, next) => s => h(next, s))(self);
        internal static void Reset() { OnLeaveStableGround = null; OnLanded = null; }
    }
}
