/*
 * Runs a dive attack: a short hop and wind-up in which the aim sets a downward dash direction,
 * then a forced dash that lasts until the character lands, where a blast scaled by the remaining
 * secondary stocks goes off. During the wind-up FixedUpdate refreshes dashVector from the aim ray,
 * and Update raycasts along it to place and scale a ground marker. Once fixedAge reaches duration
 * the marker is released and the authority pushes root motion each tick. GroundSlam is hooked to
 * the motor's hit-ground event in OnEnter and unhooked in OnExit, which also restores the
 * fall-damage flag, crosshair and camera request and, on the authority, removes all secondary
 * stocks. OutOfBounds lets other code end the dash without a slam.
 */
using EntityStates;
using EntityStates.Huntress;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;
using System;
using BansheeMod.BansheeCharacter.Content;
using BansheeMod.BansheeCharacter.Components;

namespace BansheeMod.BansheeCharacter.SkillStates
{
    /// <summary>
    /// GroundSlam is hooked from OnEnter, not from the end of the wind-up, so a landing during the
    /// wind-up also slams and ends the state.
    /// </summary>
    public class Divebomb : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Camera aim request taken in OnEnter when a CameraTargetParams exists, and disposed in
        /// OnExit under the same check.
        /// </summary>
        protected CameraTargetParams.AimRequest request;
        /// <summary>
        /// Set only when the marker came from the effect pool; ReleaseAreaIndicator uses it to
        /// choose between a pool return and a Destroy.
        /// </summary>
        private EffectManagerHelper pooledAreaIndicator;
        /// <summary>
        /// Scratch vector reused for the marker's uniform scale, with all three axes set to radius.
        /// </summary>
        private Vector3 _cachedAreaIndicatorScale = Vector3.one;
        private Vector3 dashVector = Vector3.zero;
        /// <summary>
        /// Set by OutOfBounds; after the wind-up it sends the authority to the main state in place
        /// of dashing.
        /// </summary>
        private bool outOfBounds = false;
        /// <summary>
        /// Makes the marker release and the aim-weight switch at the end of the wind-up happen
        /// once.
        /// </summary>
        private bool hasDove = false;
        /// <summary>
        /// Whether the body already ignored fall damage on entry, so OnExit clears the flag only
        /// when this state added it.
        /// </summary>
        private bool hadIgnoreFallDamage = false;
        /// <summary>
        /// Marker distance divided by 20, from the last raycast hit in UpdateAreaIndicator, and 0
        /// until one hits; it feeds both the radius and GroundSlam's damage coefficient.
        /// </summary>
        private float bonusFromDistance = 0f;

        /// <summary>
        /// Length of the wind-up in seconds, also used for the aim timer and the entry animation.
        /// </summary>
        public static float duration = 0.6f;
        public static float recoil = 7f;

        /// <summary>
        /// These static initializers read the prefabs once, when the type is first initialized;
        /// OnEnter skips the marker when this one is unset, and GroundSlam skips effects unless all
        /// three impact prefabs are set.
        /// </summary>
        public static GameObject areaIndicatorPrefab = ArrowRain.areaIndicatorPrefab;

        public static GameObject diveBombEffect = BansheeAssets.divebombEffect;
        public static GameObject diveBombEffectMed = BansheeAssets.divebombEffectMed;
        public static GameObject diveBombEffectLarge = BansheeAssets.divebombEffectLarge;

        private GameObject areaIndicatorInstance;
        private float radius;
        /// <summary>
        /// Drops both marker references along with the base reset.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.areaIndicatorInstance = null;
            this.pooledAreaIndicator = null;
        }
        public override void OnEnter()
        {
            base.OnEnter();

            // Starting marker radius is 5 plus the remaining secondary stocks, so 3 stocks give 8;
            // UpdateAreaIndicator adds the distance bonus later.
            this.radius = 5f + skillLocator.secondary.stock;

            if (Divebomb.areaIndicatorPrefab)
            {
                // The marker is either pooled or instantiated, and cleanup in FixedUpdate and OnExit
                // has to match whichever path was taken here.
                if (!EffectManager.ShouldUsePooledEffect(Divebomb.areaIndicatorPrefab))
                {
                    this.areaIndicatorInstance = UnityEngine.Object.Instantiate<GameObject>(Divebomb.areaIndicatorPrefab);
                }
                else
                {
                    this.pooledAreaIndicator = EffectManager.GetAndActivatePooledEffect(Divebomb.areaIndicatorPrefab, Vector3.zero, Quaternion.identity);
                    this.areaIndicatorInstance = this.pooledAreaIndicator.gameObject;
                }

                // The pooled or instantiated object can still be missing, so the scaling is
                // guarded.
                if (this.areaIndicatorInstance != null)
                {
                    this._cachedAreaIndicatorScale.x = this.radius;
                    this._cachedAreaIndicatorScale.y = this.radius;
                    this._cachedAreaIndicatorScale.z = this.radius;
                    this.areaIndicatorInstance.transform.localScale = this._cachedAreaIndicatorScale;
                }
            }

            characterBody.hideCrosshair = true;
            // Fall damage is suppressed for the whole dive and removed again in OnExit, so that
            // add and remove must stay paired. A body that already had it keeps it.
            this.hadIgnoreFallDamage = (characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0;
            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            // On the authority, GroundSlam runs on landing until OnExit removes the subscription.
            characterMotor.onHitGroundAuthority += GroundSlam;
            characterBody.isSprinting = true;

            characterBody.SetAimTimer(duration);

            if (cameraTargetParams)
            {
                request = cameraTargetParams.RequestAimType(CameraTargetParams.AimType.Aura);
            }

            PlayAnimation("FullBody, Override", "EnterDive", "Dive.playbackRate", duration, duration * 0.25f);
            Util.PlaySound("Play_banshee_secondary_windup", gameObject);
            GetModelAnimator().SetBool("isGliding", false);

            // Upward kick of 10 at the start, before any dash motion is applied.
            SmallHop(characterMotor, 10f);

            GetComponent<BansheeComponent>().EnableThrusters();
        }
        public override void Update()
        {
            base.Update();

            UpdateAreaIndicator();
        }
        /// <summary>
        /// Raycasts from the feet along dashVector, up to 1000 units against the bullet mask. On a
        /// hit it moves the marker to the hit point, aligns it to the surface normal and rescales
        /// it; with no hit, the marker, radius and bonusFromDistance keep their last values.
        /// </summary>
        private void UpdateAreaIndicator()
        {
            if (this.areaIndicatorInstance)
            {
                float maxDistance = 1000f;
                RaycastHit hit;
                if (Physics.Raycast(new Ray(characterBody.footPosition, this.dashVector), out hit, maxDistance, LayerIndex.CommonMasks.bullet))
                {
                    areaIndicatorInstance.transform.position = hit.point;
                    areaIndicatorInstance.transform.up = hit.normal;

                    // Example: a hit 40 units away gives 40 / 20 = 2, so with 3 stocks the radius
                    // becomes 5 + 3 + 2 = 10.
                    this.bonusFromDistance = Vector3.Distance(characterBody.footPosition, hit.point) / 20f;

                    this.radius = 5f + skillLocator.secondary.stock + bonusFromDistance;

                    _cachedAreaIndicatorScale.x = this.radius;
                    _cachedAreaIndicatorScale.y = this.radius;
                    _cachedAreaIndicatorScale.z = this.radius;
                    areaIndicatorInstance.transform.localScale = _cachedAreaIndicatorScale;
                }
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();        

            // During the wind-up the aim ray sets the dash and facing direction every tick; after
            // it, dashVector stays at its last value.
            if (base.fixedAge < duration)
            {
                this.dashVector = base.GetAimRay().direction;
                // The y component is held between -1 and -cos 60° = -0.5, so a level aim such as
                // (1, 0, 0) becomes (1, -0.5, 0) and the dash always heads downward. The vector is
                // not renormalized, so that example is about 1.12 long.
                this.dashVector.y = Mathf.Clamp(this.dashVector.y, -1f, -Mathf.Cos(60f * Mathf.Deg2Rad));
                base.characterDirection.forward = this.dashVector;
                base.characterDirection.moveVector = this.dashVector;
            }

            if (base.fixedAge >= duration)
            {               
                // The marker is released and hasDove set in the same block, so it runs once. Aim
                // weight drops to 0 as the dash starts, and OnExit sets it back to 1.
                if (this.areaIndicatorInstance && !this.hasDove)
                {
                    Animator animator = base.GetAimAnimator().animatorComponent;
                    base.GetAimAnimator().enableAimWeight = true;
                    animator.SetFloat("aimWeight", 0);

                    this.ReleaseAreaIndicator();
                    this.hasDove = true;
                }

                if (base.isAuthority)
                {    
                    // Only the authority moves the body or changes state; it keeps dashing every
                    // tick until GroundSlam or OutOfBounds ends the state.
                    if (!this.outOfBounds)
                    {
                        this.HandleMovement();
                    }
                    else
                    {
                        this.outer.SetNextStateToMain();
                    }
                }
            }
        }
        /// <summary>
        /// Returns a pooled marker to its owning pool and otherwise destroys the object, then
        /// clears both references so FixedUpdate and OnExit don't release it again.
        /// </summary>
        private void ReleaseAreaIndicator()
        {
            if (this.pooledAreaIndicator != null && this.pooledAreaIndicator.OwningPool != null)
            {
                this.pooledAreaIndicator.OwningPool.ReturnObject(this.pooledAreaIndicator);
            }
            else
            {
                EntityState.Destroy(this.areaIndicatorInstance);
            }                               

            this.areaIndicatorInstance = null;
            this.pooledAreaIndicator = null;
        }
        protected void HandleMovement()
        {
            // Step per tick along dashVector: with move speed 7 and a 1/60 s tick, 7 × 18 / 60 =
            // 2.1 units, times the vector's length.
            base.characterMotor.rootMotion += this.dashVector * this.moveSpeedStat * 18f * Time.fixedDeltaTime;
        }
        /// <summary>
        /// Entry point for other code to end the dash early; it takes effect on the first
        /// FixedUpdate after the wind-up.
        /// </summary>
        public void OutOfBounds()
        {
            this.outOfBounds = true;
        }
        /// <summary>
        /// Authority-only impact: fires one blast at the landing point, adds camera recoil, spawns
        /// a sized effect and returns to the main state. Damage and proc coefficient scale with the
        /// secondary stocks still held at this point, before OnExit removes them.
        /// </summary>
        private void GroundSlam(ref CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            if (base.isAuthority)
            {
                // Example: with config coefficient c, bonusFromDistance 2 and 3 stocks, the
                // coefficient is (c + 2 / 5) × 3 = (c + 0.4) × 3; with 0 stocks it is 0.
                float damageCoefficient = (BansheeConfig.diveBombDamageCoefficient.Value + bonusFromDistance / 5) * skillLocator.secondary.stock;

                bool crit = RollCrit();
                DamageTypeCombo damageType = DamageType.Stun1s;
                damageType.damageSource = DamageSource.Secondary;

                // Proc coefficient is 0.2 per stock but at least 0.6, so 5 stocks give 1.0 and 1
                // to 3 give 0.6. With no falloff, the whole radius, the marker's last radius,
                // takes full damage.
                BlastAttack blastAttack = new BlastAttack
                {
                    radius = this.radius,
                    procCoefficient = Mathf.Max(0.6f, (0.2f * skillLocator.secondary.stock)),
                    position = hitGroundInfo.position,
                    attacker = gameObject,
                    teamIndex = teamComponent.teamIndex,
                    crit = crit,
                    baseDamage = characterBody.damage * damageCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    falloffModel = BlastAttack.FalloffModel.None,
                    attackerFiltering = AttackerFiltering.NeverHitSelf,
                    damageType = damageType
                };
                blastAttack.Fire();
                
                base.AddRecoil(-0.4f * Divebomb.recoil, -0.8f * Divebomb.recoil, -0.3f * Divebomb.recoil, 0.3f * Divebomb.recoil);
                
                if (diveBombEffect && diveBombEffectMed && diveBombEffectLarge)
                {
                    GameObject effectToSpawn = diveBombEffect;

                    // Full stocks pick the large effect, and at least half of maxStock picks the
                    // medium one. The halving is float division, so 3 of 5 counts; anything less
                    // gets the small effect.
                    if (skillLocator.secondary.stock == skillLocator.secondary.maxStock)
                    {
                        effectToSpawn = diveBombEffectLarge;
                    }
                    else if (skillLocator.secondary.stock >= skillLocator.secondary.maxStock / 2f)
                    {
                        effectToSpawn = diveBombEffectMed;
                    }

                    // Both the shake amplitude and the effect scale equal the stock count; the
                    // amplitude is written to the prefab's own ShakeEmitter.
                    ShakeEmitter shakeEmitter = effectToSpawn.GetComponent<ShakeEmitter>();
                    shakeEmitter.wave.amplitude = skillLocator.secondary.stock;
                    EffectData effectData = new EffectData
                    {
                        scale = skillLocator.secondary.stock,
                        origin = hitGroundInfo.position,
                        rotation = UnityEngine.Quaternion.identity
                    };
                    EffectManager.SpawnEffect(effectToSpawn, effectData, true);
                }

                this.outer.SetNextStateToMain();
            }
        }
        /// <summary>
        /// Runs however the state ends, so it also releases a marker still held from an unfinished
        /// wind-up.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();

            Animator animator = base.GetAimAnimator().animatorComponent;
            base.GetAimAnimator().enableAimWeight = false;
            animator.SetFloat("aimWeight", 1);

            GetComponent<BansheeComponent>().DisableThrusters();

            // A dive that ends within its wind-up still holds the marker.
            if (this.areaIndicatorInstance) this.ReleaseAreaIndicator();

            this.PlayAnimation("Fullbody, Override", "DiveBombImpact");
            characterBody.hideCrosshair = false;

            // Every dive spends the whole secondary charge, whether or not a slam happened.
            if (isAuthority) characterBody.skillLocator.secondary.RemoveAllStocks();
            characterMotor.onHitGroundAuthority -= GroundSlam;
            if (!this.hadIgnoreFallDamage) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;

            if (cameraTargetParams)
            {
                request.Dispose();
            }
        }
        /// <summary>
        /// Death is the lowest interrupt priority that may replace the dive.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
        /// <summary>
        /// dashVector is synced so peers without authority use the authority's dash direction.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(dashVector);
        }
        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            dashVector = reader.ReadVector3();
        }
    }
}
