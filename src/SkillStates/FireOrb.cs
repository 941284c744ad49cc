/*
 * Fires one homing wisp orb at the target held by the character's BansheeTracker. The authority
 * reads the target on entry and sends it to peers through OnSerialize. The server builds the orb
 * once fixedAge passes a quarter of the attack-speed-scaled duration, or in OnExit if the state
 * ends first. Ending before the full duration hands the leftover time to the tracker as an
 * internal cooldown.
 */
using BansheeMod.BansheeCharacter.Components;
using BansheeMod.BansheeCharacter.Content;
using EntityStates;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    public class FireOrb : BaseSkillState
    {
        public static float baseDuration = 0.9f;

        protected float duration;

        private HurtBox initialOrbTarget;

        private BansheeTracker tracker;

        private bool hasFired = false;

        public override void OnEnter()
        {
            base.OnEnter();

            tracker = GetComponent<BansheeTracker>();

            if (tracker && isAuthority)
            {
                this.initialOrbTarget = tracker.GetTrackingTarget();
            }

            // Example: attack speed 1.5 gives 0.9 / 1.5 = 0.6 s, so the orb leaves at 0.15 s.
            duration = baseDuration / attackSpeedStat;

            characterBody.SetAimTimer(duration);
            PlayAnimation("Umbrella, Additive", "FireWisp", "Umbrella.playbackRate", duration / 4, 0);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!hasFired && fixedAge >= (duration / 4f))
            {
                Fire();
            }
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }
        protected virtual void Fire()
        {
            if (NetworkServer.active)
            {
                BansheeOrb bansheeOrb = new BansheeOrb();

                bansheeOrb.origin = FindModelChild("WispMuzzle").position;
                bansheeOrb.damageValue = base.characterBody.damage * BansheeConfig.wispDamageCoefficient.Value;
                bansheeOrb.teamIndex = base.characterBody.teamComponent.teamIndex;
                bansheeOrb.attacker = base.gameObject;
                bansheeOrb.damageColorIndex = DamageColorIndex.Bleed;
                bansheeOrb.scale = 1f;
                bansheeOrb.effectType = DevilOrb.EffectType.Wisp;
                bansheeOrb.procCoefficient = 1f;

                // Assigns and tests the target in one step. The orb is queued only when the target
                // resolves to a HurtBox, and its crit is rolled from the body's crit chance.
                // hasFired is set on the server even without a target.
                if (bansheeOrb.target = initialOrbTarget)
                {
                    bansheeOrb.isCrit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master);
                    OrbManager.instance.AddOrb(bansheeOrb);
                }

                hasFired = true;
            }
        }
        public override void OnExit()
        {
            base.OnExit();
            if (!hasFired) Fire();

            if (tracker)
            {
                // Example: leaving at 0.2 s of a 0.6 s duration sets a 0.4 s cooldown.
                if (fixedAge < duration)
                {
                    tracker.SetInternalCooldown(duration - fixedAge);
                }
            }
        }
        public override void OnSerialize(NetworkWriter writer)
        {
            // Only the target is written here, without the base data, and OnDeserialize reads it
            // back the same way.
            writer.Write(HurtBoxReference.FromHurtBox(this.initialOrbTarget));
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            this.initialOrbTarget = reader.ReadHurtBoxReference().ResolveHurtBox();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
