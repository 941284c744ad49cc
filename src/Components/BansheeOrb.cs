/*
 * Extends DevilOrb so that orbs of the Wisp type start with their own effect, while every other
 * type falls through to the base Begin. On arrival the orb damages the target's health component
 * with a chosen damage source and raises the global hit events. If the attacker is the Banshee
 * body, it then tells clients to add one secondary stock.
 */
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using BansheeMod.BansheeCharacter.Content;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;
using R2API.Networking;

namespace BansheeMod.BansheeCharacter.Components
{
    public class BansheeOrb : DevilOrb
    {
        public DamageSource damageSource;
        private const float travelSpeed = 30f;

        public override void Begin()
        {
            if (effectType != EffectType.Wisp)
            {
                base.Begin();
                return;
            }
            // Travel time scales with distance at 30 units per second; for example, a target 45
            // units away gives 1.5 seconds. The same duration goes to the effect through
            // genericFloat.
            base.duration = base.distanceToTarget / BansheeOrb.travelSpeed;
            EffectData effectData = new EffectData
            {
                scale = this.scale,
                origin = this.origin,
                genericFloat = base.duration
            };
            effectData.SetHurtBoxReference(this.target);
            EffectManager.SpawnEffect(BansheeAssets.wispOrbEffect, effectData, true);
        }

        public override void OnArrival()
        {
            if (target)
            {
                HealthComponent healthComponent = target.healthComponent;
                if (healthComponent)
                {
                    DamageInfo damageInfo = new DamageInfo
                    {
                        damage = this.damageValue,
                        attacker = this.attacker,
                        inflictor = null,
                        force = Vector3.zero,
                        crit = this.isCrit,
                        procChainMask = this.procChainMask,
                        procCoefficient = this.procCoefficient,
                        position = target.transform.position,
                        damageColorIndex = this.damageColorIndex,
                    };
                    // damageSource lives on the damageType value, so it is set after the
                    // initializer rather than inside it.
                    damageInfo.damageType.damageSource = this.damageSource;
                    healthComponent.TakeDamage(damageInfo);
                    // The hit events receive the same DamageInfo that was just applied.
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);
                }

                CharacterBody attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
                // The stock message is sent whenever a target exists, even if that target had no
                // health component to damage.
                if (attackerBody && attackerBody.bodyIndex == BodyCatalog.FindBodyIndex("BansheeBody"))
                {
                    NetworkIdentity networkIdentity = attackerBody.GetComponent<NetworkIdentity>();
                    // Without a NetworkIdentity there is no id to put in the message, so nothing
                    // is sent.
                    if (!networkIdentity) return;
                    new SyncSecondaryStock(networkIdentity.netId).Send(NetworkDestination.Clients);
                }



            }
        }
    }
}
